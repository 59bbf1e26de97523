using System.ServiceModel;
using Elretra.Tools.Helpers;

namespace Elretra.Discovery.Infrastructure
{
    public enum DiscoveryEndpointChange
    {
        Added,
        Removed
    }

    /// <summary>
    /// Receives the endpoints that discovery methods find or lose.
    /// </summary>
    public interface IDiscoveryOutput
    {
        LlTraceSource Ts { get; }

        void FireEndpointChange(EndpointAddress address, DiscoveryEndpointChange change);
    }
}
