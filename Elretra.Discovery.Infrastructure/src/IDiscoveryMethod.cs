using System.Threading.Tasks;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// One way of finding service endpoints; what it finds goes to its IDiscoveryOutput.
    /// </summary>
    public interface IDiscoveryMethod
    {
        bool IsEnabled { get; }

        /// <summary>
        /// True when FindEndpointsAsync is the way to search.
        /// </summary>
        bool UseAsync { get; }

        /// <summary>
        /// Starts watching for changes; false when the method can only be polled.
        /// </summary>
        bool StartMonitoring();

        void FindEndpoints();

        Task FindEndpointsAsync();
    }
}
