using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// WS-Discovery over UDP: probes the local network, and listens for the services' online and
    /// offline announcements.
    /// </summary>
    public class WcfUdpDiscoveryMethod : IDiscoveryMethod, IDisposable
    {
        private static readonly TimeSpan FindDuration = TimeSpan.FromSeconds(5);
        private readonly IDiscoveryOutput _discoveryOutput;
        private ServiceHost _announcementHost;

        public WcfUdpDiscoveryMethod(IDiscoveryOutput discoveryOutput)
        {
            _discoveryOutput = discoveryOutput;
            IsEnabled = ConfigHelper.GetBoolSetting("DiscoverViaUdp", IsEnabled);
        }

        public bool IsEnabled { get; } = true;

        public bool UseAsync { get; } = true;

        public bool StartMonitoring()
        {
            try
            {
                var announcements = new AnnouncementService();
                announcements.OnlineAnnouncementReceived += (s, e) =>
                    _discoveryOutput.FireEndpointChange(e.EndpointDiscoveryMetadata, DiscoveryEndpointChange.Added);
                announcements.OfflineAnnouncementReceived += (s, e) =>
                    _discoveryOutput.FireEndpointChange(e.EndpointDiscoveryMetadata, DiscoveryEndpointChange.Removed);
                _announcementHost = new ServiceHost(announcements);
                _announcementHost.AddServiceEndpoint(new UdpAnnouncementEndpoint());
                _announcementHost.Open();
                return true;
            }
            catch (Exception ex)
            {
                _discoveryOutput.Ts?.TraceException(ex, nameof(StartMonitoring));
                _announcementHost?.Abort();
                _announcementHost = null;
                return false;
            }
        }

        public void FindEndpoints()
        {
            try
            {
                var client = new DiscoveryClient(new UdpDiscoveryEndpoint());
                foreach (var edm in client.Find(new FindCriteria { Duration = FindDuration }).Endpoints)
                {
                    _discoveryOutput.FireEndpointChange(edm, DiscoveryEndpointChange.Added);
                }

                client.Close();
            }
            catch (Exception ex)
            {
                _discoveryOutput.Ts?.TraceException(ex, nameof(FindEndpoints));
            }
        }

        public Task FindEndpointsAsync() => Task.Run(() => FindEndpoints());

        public void Dispose()
        {
            _announcementHost?.Close();
        }
    }
}
