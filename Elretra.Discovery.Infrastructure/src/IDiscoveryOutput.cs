using System.ServiceModel;
using System.ServiceModel.Discovery;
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

        void FireEndpointChange(EndpointDiscoveryMetadata metadata, DiscoveryEndpointChange change);
    }
}
