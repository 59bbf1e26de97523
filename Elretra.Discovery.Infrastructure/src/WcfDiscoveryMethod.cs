using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// WS-Discovery: probes for services, and listens for their online and offline announcements.
    /// </summary>
    public abstract class WcfDiscoveryMethod : IDiscoveryMethod, IDisposable
    {
        /// <summary>
        /// Each probe waits this long for replies, so a search with a discovery endpoint lasts at
        /// least about 5 seconds.
        /// </summary>
        private static readonly TimeSpan FindDuration = TimeSpan.FromSeconds(5);
        private readonly IDiscoveryOutput _discoveryOutput;
        private ServiceHost _announcementHost;

        /// <param name="enabledSetting">The setting that can switch this method off.</param>
        protected WcfDiscoveryMethod(IDiscoveryOutput discoveryOutput, string enabledSetting)
        {
            _discoveryOutput = discoveryOutput;
            // The method is on unless the setting says otherwise.
            IsEnabled = ConfigHelper.GetBoolSetting(enabledSetting, true);
        }

        public bool IsEnabled { get; }

        /// <summary>
        /// Always true, so a search calls FindEndpointsAsync, which runs FindEndpoints on a worker
        /// thread.
        /// </summary>
        public bool UseAsync { get; } = true;

        /// <summary>
        /// Where announcements come in; null for none.
        /// </summary>
        protected abstract AnnouncementEndpoint CreateAnnouncementEndpoint();

        /// <summary>
        /// Where probes go; null for none.
        /// </summary>
        protected abstract DiscoveryEndpoint CreateDiscoveryEndpoint();

        public bool StartMonitoring()
        {
            try
            {
                var endpoint = CreateAnnouncementEndpoint();
                // Having no announcement endpoint means not monitoring; it is not an error.
                if (endpoint == null)
                    return false;
                var announcements = new AnnouncementService();
                announcements.OnlineAnnouncementReceived += (s, e) =>
                    _discoveryOutput.FireEndpointChange(e.EndpointDiscoveryMetadata, DiscoveryEndpointChange.Added);
                announcements.OfflineAnnouncementReceived += (s, e) =>
                    _discoveryOutput.FireEndpointChange(e.EndpointDiscoveryMetadata, DiscoveryEndpointChange.Removed);
                // The host is kept so Dispose can close it.
                _announcementHost = new ServiceHost(announcements);
                _announcementHost.AddServiceEndpoint(endpoint);
                _announcementHost.Open();
                return true;
            }
            catch (Exception ex)
            {
                _discoveryOutput.Ts?.TraceException(ex, $"{GetType().Name}.{nameof(StartMonitoring)}");
                // A host that failed partway is torn down, and the null leaves Dispose nothing to
                // close.
                _announcementHost?.Abort();
                _announcementHost = null;
                return false;
            }
        }

        public void FindEndpoints()
        {
            try
            {
                var endpoint = CreateDiscoveryEndpoint();
                if (endpoint == null)
                    return;
                var client = new DiscoveryClient(endpoint);
                // Find blocks for FindDuration. Each reply is reported as Added; a lost endpoint
                // is learned only through an offline announcement.
                foreach (var edm in client.Find(new FindCriteria { Duration = FindDuration }).Endpoints)
                {
                    _discoveryOutput.FireEndpointChange(edm, DiscoveryEndpointChange.Added);
                }

                client.Close();
            }
            catch (Exception ex)
            {
                // Failures are traced and not rethrown, so one method cannot fail the whole
                // search.
                _discoveryOutput.Ts?.TraceException(ex, $"{GetType().Name}.{nameof(FindEndpoints)}");
            }
        }

        public Task FindEndpointsAsync() => Task.Run(() => FindEndpoints());

        public void Dispose()
        {
            // When monitoring never started, there is nothing to close.
            _announcementHost?.Close();
        }
    }
}
