using System.ServiceModel.Discovery;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// WS-Discovery over UDP multicast on the local network.
    /// </summary>
    public class WcfUdpDiscoveryMethod : WcfDiscoveryMethod
    {
        public WcfUdpDiscoveryMethod(IDiscoveryOutput discoveryOutput) : base(discoveryOutput, "DiscoverViaUdp")
        {
        }

        /// <summary>
        /// Both endpoints always exist, so an enabled UDP method always monitors and probes.
        /// </summary>
        protected override AnnouncementEndpoint CreateAnnouncementEndpoint() => new UdpAnnouncementEndpoint();

        protected override DiscoveryEndpoint CreateDiscoveryEndpoint() => new UdpDiscoveryEndpoint();
    }
}
