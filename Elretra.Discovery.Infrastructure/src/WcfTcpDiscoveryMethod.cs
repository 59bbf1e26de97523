using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// Managed discovery over TCP: probes a discovery proxy, and hosts an announcement service
    /// that services announce themselves to.
    /// </summary>
    public class WcfTcpDiscoveryMethod : WcfDiscoveryMethod
    {
        private readonly DiscoveryServiceConfig _discoveryConfig;
        private readonly DiscoveryServiceConfig _serviceConfig;

        public WcfTcpDiscoveryMethod(DiscoveryServiceConfig discoveryConfig, DiscoveryServiceConfig serviceConfig,
            IDiscoveryOutput discoveryOutput) : base(discoveryOutput, "DiscoverViaTcp")
        {
            _discoveryConfig = discoveryConfig;
            _serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Without a service address nothing is monitored. With one, announcements are received at
        /// that address over its binding.
        /// </summary>
        protected override AnnouncementEndpoint CreateAnnouncementEndpoint() =>
            _serviceConfig?.Address == null ? null : new AnnouncementEndpoint(_serviceConfig.Binding, new EndpointAddress(_serviceConfig.Address));

        /// <summary>
        /// Without a discovery address no probes are sent.
        /// </summary>
        protected override DiscoveryEndpoint CreateDiscoveryEndpoint() =>
            _discoveryConfig?.Address == null ? null : new DiscoveryEndpoint(_discoveryConfig.Binding, new EndpointAddress(_discoveryConfig.Address));
    }
}
