/*
 * Keeps a lock-guarded list of discovered PCmover endpoints and builds connections to them. The
 * constructor reads host filter settings, registers four discovery methods with the
 * DiscoveryCustomer base and starts a thread that calls FindAsync in a loop. The overridden
 * discovery hooks filter each host through IsHostOk and then add, refresh or remove entries in
 * _endpoints. Every change to the list is published on the Prism event aggregator as
 * EndpointFound, EndpointRefreshed or EndpointLost. _endpointLock guards the list and
 * _filteredHosts guards the three host sets. The ConnectTo methods do not use the list; each
 * builds a script or WCF connection for the address it is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using Helpers.Wcf.Ema;
using Elretra.Discovery.Infrastructure;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using PCmover.Infrastructure;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.DiscoveryEvents;

namespace TransferManager.Services
{
    public class PcmoverWcf : DiscoveryCustomer, IPcmoverWcf
    {
        /// <summary>
        /// Manual reset, so once StopDiscovery sets it, it stays signalled and the discovery loop
        /// ends at its next wait.
        /// </summary>
        private readonly ManualResetEvent _exitDiscoveryEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset, so each RefreshDiscovery call wakes the loop for exactly one extra discovery
        /// round before it resets itself.
        /// </summary>
        private readonly AutoResetEvent _refreshDiscoveryEvent = new AutoResetEvent(false);
        private readonly object _endpointLock = new object();
        private readonly List<PcmoverEndpointAddress> _endpoints = new List<PcmoverEndpointAddress>();
        private readonly Thread _discoveryThread;
        private readonly IEventAggregator _eventAggregator;
        private bool _useOnlyTheseHosts;
        /// <summary>
        /// Host names here and in the two sets below are stored upper-cased, so every lookup must
        /// upper-case its input first.
        /// </summary>
        private HashSet<string> _onlyTheseHosts = new HashSet<string>();
        private HashSet<string> _ignoreTheseHosts = new HashSet<string>();
        /// <summary>
        /// Hosts already rejected by IsHostOk, so that each rejection is traced only once; it is
        /// also the lock object for all three host sets.
        /// </summary>
        private HashSet<string> _filteredHosts = new HashSet<string>();

        public PcmoverWcf(IEventAggregator eventAggregator, LlTraceSource ts) : base(ts)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<RemoveComputerRequest>().Subscribe(OnRemoveComputerRequest);
            Ts.TraceInformation(
                "Load contracts namespace = http://contracts.example/services/pcmoverloadercontracts/v2.0056");
            Ts.TraceInformation(
                "PCmover contracts namespace = http://contracts.example/services/contracts/v2.0056");
            Ts.TraceInformation(
                "Download Manager contracts namespace = http://contracts.example/services/downloadcontracts/v2.0056");
            Ts.TraceInformation(
                "PCmover Unified contracts namespace = http://contracts.example/services/unifiedcontracts/v2.0056");
            // The filters must be loaded before the discovery methods and the thread start,
            // because the discovery hooks call IsHostOk and would otherwise let every host
            // through.
            ProcessConfig();
            AddDiscoveryMethod(new WcfUdpDiscoveryMethod(this));
            DiscoveryServiceConfig discoveryConfig = new DiscoveryServiceConfig();
            DiscoveryServiceConfig serviceConfig = new DiscoveryServiceConfig("localAnnouncementService",
                DiscoveryConstants.DiscoveryServiceScheme, 29721,
                NetworkHelper.LocalHostName, "TransferManager/none/none/Announcement", null);
            AddDiscoveryMethod(new WcfTcpDiscoveryMethod(discoveryConfig, serviceConfig, this));
            AddDiscoveryMethod(new RelayDiscoveryMethod(this));
            AddDiscoveryMethod(new EmaDiscoveryMethod(this));
            _discoveryThread = new Thread(DiscoveryThread);
            _discoveryThread.Start();
        }

        /// <summary>
        /// Both settings are comma-separated lists, upper-cased and split with empty entries
        /// dropped. For example, onlyHosts "pc1,,pc2" gives {"PC1","PC2"} and turns on the allow
        /// list; an empty setting leaves _useOnlyTheseHosts false.
        /// </summary>
        private void ProcessConfig()
        {
            string[] onlyHostsArray = ConfigHelper.GetStringSetting("onlyHosts", "").ToUpper().Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (var host in onlyHostsArray)
            {
                _onlyTheseHosts.Add(host);
                _useOnlyTheseHosts = true;
            }

            string[] ignoreHostsArray = ConfigHelper.GetStringSetting("ignoreHosts", "").ToUpper().Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (var host in ignoreHostsArray)
            {
                _ignoreTheseHosts.Add(host);
            }
        }

        /// <summary>
        /// The allow list is checked first, but only when it is configured, and the ignore list is
        /// checked next. With onlyHosts "PC1" and ignoreHosts empty, "pc1" passes and "pc3" fails;
        /// "pc3" is traced the first time only, because _filteredHosts.Add returns false for it on
        /// later calls.
        /// </summary>
        private bool IsHostOk(string hostName)
        {
            string upper = hostName.ToUpper();
            bool goodHost = true;
            lock (_filteredHosts)
            {
                if (_useOnlyTheseHosts)
                {
                    goodHost = _onlyTheseHosts.Contains(upper);
                }

                if (goodHost)
                {
                    goodHost = !_ignoreTheseHosts.Contains(upper);
                }

                if (!goodHost && _filteredHosts.Add(upper))
                {
                    Ts.TraceCaller(TraceEventType.Verbose, $"Ignoring host {hostName}");
                }
            }

            return goodHost;
        }

        /// <summary>
        /// Reverses a block on one host. The host is added to the allow list only when that list is
        /// in use, because otherwise every host not ignored already passes. It is also dropped from
        /// _filteredHosts, so a later rejection is traced again.
        /// </summary>
        public void AllowHost(string hostName)
        {
            Ts.TraceCaller(TraceEventType.Verbose, hostName);
            string upper = hostName.ToUpper();
            lock (_filteredHosts)
            {
                if (_useOnlyTheseHosts)
                {
                    _onlyTheseHosts.Add(upper);
                }

                _ignoreTheseHosts.Remove(upper);
                _filteredHosts.Remove(upper);
            }
        }

        /// <summary>
        /// The host goes on the ignore list so later discoveries of it are dropped, and its
        /// endpoints that are already known are removed, with EndpointLost raised for each one.
        /// </summary>
        private void OnRemoveComputerRequest(string hostName)
        {
            Ts.TraceCaller(TraceEventType.Verbose, hostName);
            string upper = hostName.ToUpper();
            lock (_filteredHosts)
            {
                _ignoreTheseHosts.Add(upper);
                _filteredHosts.Remove(upper);
            }

            RemoveHostEndpoints(hostName);
        }

        /// <summary>
        /// WaitAny returns 0 only for the exit event. Returning 1 (refresh) or WaitTimeout after
        /// DiscoveryRetryTime both start another FindAsync round, so the loop ends only after
        /// StopDiscovery.
        /// </summary>
        private async void DiscoveryThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { _exitDiscoveryEvent, _refreshDiscoveryEvent };

            do
            {
                await FindAsync();
            } while (WaitHandle.WaitAny(waitHandles, DiscoveryConstants.DiscoveryRetryTime) != 0);
        }

        public void RefreshDiscovery()
        {
            _refreshDiscoveryEvent.Set();
        }

        public void StopDiscovery()
        {
            _exitDiscoveryEvent.Set();
        }

        /// <summary>
        /// Every known endpoint is marked as missed at the start of a round. AddEndpointData resets
        /// the count to zero when the endpoint is found again, so a count above zero at the end of
        /// the round means it was not seen.
        /// </summary>
        protected override void OnDiscoveryBegin()
        {
            lock (_endpointLock)
            {
                foreach (PcmoverEndpointAddress address in _endpoints)
                {
                    ++address.MissedDiscoveryCount;
                }
            }

            _eventAggregator.GetEvent<StartDiscovery>().Publish();
            base.OnDiscoveryBegin();
        }

        /// <summary>
        /// Endpoints missed in this round are either dropped or retried. For example, with a count
        /// of 2 and DiscoveryMissedLimit 3, the endpoint stays and a refresh is requested; on the
        /// next miss the count reaches 3 and it is removed.
        /// </summary>
        protected override void OnDiscoveryEnd()
        {
            List<PcmoverEndpointAddress> missedEndpoints;
            lock (_endpointLock)
            {
                // A snapshot is taken under the lock so that RemoveEndpointData, which takes the
                // same lock, can run on each entry afterwards.
                missedEndpoints = _endpoints.Where(e => e.MissedDiscoveryCount > 0).ToList();
            }

            bool needRefresh = false;
            foreach (PcmoverEndpointAddress lostEndpoint in missedEndpoints)
            {
                if (lostEndpoint.MissedDiscoveryCount >= DiscoveryConstants.DiscoveryMissedLimit)
                {
                    Ts.TraceCaller(
                        $"We missed seeing {lostEndpoint.DisplayName} {lostEndpoint.MissedDiscoveryCount} times, and so we will remove the endpoint");
                    RemoveEndpointData(lostEndpoint);
                }
                else
                {
                    needRefresh = true;
                }
            }

            base.OnDiscoveryEnd();
            // if there are some misses, there is a new attempt
            if (needRefresh)
            {
                RefreshDiscovery();
            }
        }

        protected override void OnEndpointFound(EndpointDiscoveryMetadata edm)
        {
            if (!IsHostOk(edm.Address.Uri.Host))
            {
                return;
            }

            // Hosts that fail the filter are dropped before any endpoint object is built.
            var address = new PcmoverEndpointAddress(edm, false);
            AddEndpointData(address);
        }

        protected override void OnEndpointLost(EndpointDiscoveryMetadata edm)
        {
            Ts.TraceCaller($"Notification that {edm.GetFriendlyName()} is lost, so remove the endpoint");
            // A new address object is built only to match the stored entry by Uri;
            // RemoveEndpointData finds and removes the entry that is stored.
            RemoveEndpointData(new PcmoverEndpointAddress(edm, false));
        }

        protected override void OnEndpointFound(EndpointAddress address)
        {
            var pcmAddress = new PcmoverEndpointAddress(address, false);
            // Addresses the PcmoverEndpointAddress cannot parse as valid are ignored, as are hosts
            // that fail the filter.
            if (pcmAddress.IsValid && IsHostOk(pcmAddress.HostName))
            {
                AddEndpointData(pcmAddress);
            }
        }

        protected override void OnEndpointLost(EndpointAddress address)
        {
            Ts.TraceCaller(
                $"Notification from RelayAnnouncementCustomer that {address.Uri} is lost, so remove the endpoint");
            RemoveEndpointData(new PcmoverEndpointAddress(address, false));
        }

        /// <summary>
        /// EndpointLost is published while the list lock is still held, so handlers run before
        /// other threads can change the list.
        /// </summary>
        private void RemoveEndpoints(IEnumerable<PcmoverEndpointAddress> endpoints)
        {
            lock (_endpointLock)
            {
                foreach (PcmoverEndpointAddress address in endpoints)
                {
                    Ts.TraceCaller("Removing endpoint " + address.DisplayName);
                    _endpoints.Remove(address);
                    _eventAggregator.GetEvent<EndpointLost>()?.Publish(address);
                }
            }
        }

        public void RemoveHostEndpoints(string hostName)
        {
            if (hostName == null)
            {
                return;
            }

            List<PcmoverEndpointAddress> endpoints;
            lock (_endpointLock)
            {
                // Host names are compared case-insensitively, matching the upper-cased host
                // filters.
                endpoints = _endpoints.Where(e => string.Compare(e.HostName, hostName, true) == 0).ToList();
            }

            RemoveEndpoints(endpoints);
        }

        public void RemoveEndpoint(EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
            {
                return;
            }

            List<PcmoverEndpointAddress> endpoints;
            lock (_endpointLock)
            {
                // Matches by EndpointAddress equality instead of by Uri as the Data methods do.
                endpoints = _endpoints.Where(e => e.Address == endpointAddress).ToList();
            }

            RemoveEndpoints(endpoints);
        }

        public IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints()
        {
            lock (_endpointLock)
            {
                // Returns a copy, so callers can enumerate it without holding _endpointLock.
                return _endpoints.ToList();
            }
        }

        public void RemoveEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            // Null and invalid addresses are ignored, as are named-pipe addresses, which are never
            // added; matching is by Uri.
            if (pcmAddress != null && pcmAddress.IsValid && pcmAddress.Address.Uri.Scheme != Uri.UriSchemeNetPipe)
            {
                lock (_endpointLock)
                {
                    PcmoverEndpointAddress remove =
                        _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                    if (remove != null)
                    {
                        _endpoints.Remove(remove);
                        Ts.TraceCaller(pcmAddress.DisplayName);
                        _eventAggregator.GetEvent<EndpointLost>().Publish(remove);
                    }
                }
            }
        }

        public void AddEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            if (pcmAddress != null && pcmAddress.IsValid && pcmAddress.Address.Uri.Scheme != Uri.UriSchemeNetPipe)
            {
                lock (_endpointLock)
                {
                    PcmoverEndpointAddress add =
                        _endpoints.Find(e => e.Address.Uri == pcmAddress.Address.Uri);
                    if (add == null)
                    {
                        _endpoints.Add(pcmAddress);
                        Ts.TraceCaller(pcmAddress.DisplayName);
                        _eventAggregator.GetEvent<EndpointFound>().Publish(pcmAddress);
                    }
                    else // refresh state information
                    {
                        add.DiscoveryTime = DateTime.Now;
                        add.MissedDiscoveryCount = 0;
                        _eventAggregator.GetEvent<EndpointRefreshed>().Publish(pcmAddress);
                    }
                }
            }
        }

        public IConnectToService GetConnector(EndpointAddress endpointAddress)
        {
            // Only service-bus relay addresses get a connector; a null address or any other scheme
            // gives null.
            if (endpointAddress?.Uri?.Scheme != LlEndpoint.UriSchemeServiceBus)
            {
                return null;
            }
            return new RelayServiceConnector(endpointAddress, Ts);
        }

        public async Task<IPcmoverLoaderConnection> ConnectToLoaderAsync(EndpointAddress uiEndpointAddress,
            EndpointAddress serviceEndpointAddress)
        {
            // The UI endpoint is tried first and the service endpoint is used as a fallback. The
            // result is null when neither yields an open connection.
            return await Task.Run(() =>
            {
                IPcmoverLoaderConnection loaderConnection = PcmoverLoaderConnectionFactory.Create(uiEndpointAddress, Ts);
                if (loaderConnection == null || !loaderConnection.IsOpen)
                {
                    loaderConnection = PcmoverLoaderConnectionFactory.Create(serviceEndpointAddress, Ts);
                    if (loaderConnection != null && !loaderConnection.IsOpen)
                    {
                        loaderConnection = null;
                    }
                }

                return loaderConnection;
            });
        }
            
        public async Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress)
        {
            // Script-scheme addresses get a script connection and all others a WCF connection. The
            // connection is built on the thread pool, and null is returned when it is not open
            // afterwards; the same pattern holds in the ConnectTo methods below.
            return await Task.Run(() =>
            {
                if (endpointAddress == null)
                {
                    return null;
                }
                    
                IPcmoverQueryConnection queryConnection;
                if (SchemeHelper.IsScriptConnectionType(endpointAddress.Uri))
                {
                    queryConnection = new PcmoverScrConnection(endpointAddress, null, null, Ts);
                }
                else
                {
                    queryConnection = new PcmoverQueryWcfConnection(endpointAddress, Ts);
                }
                if (!queryConnection.IsOpen)
                {
                    return null;
                }

                return queryConnection;
            });
        }
        public async Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress,
                    IPcmoverMonitorCallback callback)
        {
            return await Task.Run(() =>
            {
                if (endpointAddress == null)
                {
                    return null;
                }
                    
                IPcmoverMonitorConnection monitorConnection;
                if (SchemeHelper.IsScriptConnectionType(endpointAddress.Uri))
                {
                    monitorConnection = new PcmoverScrConnection(endpointAddress, callback, null, Ts);
                }
                else
                {
                    monitorConnection = new PcmoverMonitorWcfConnection(endpointAddress, callback, Ts);
                }
                if (!monitorConnection.IsOpen)
                {
                    return null;
                }

                return monitorConnection;
            });
        }
            
        public async Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress,
            IPcmoverControlCallback callback)
        {
            return await Task.Run(() =>
            {
                if (endpointAddress == null)
                {
                    return null;
                }
                    
                IPcmoverControlConnection controlConnection;
                if (SchemeHelper.IsScriptConnectionType(endpointAddress.Uri))
                {
                    controlConnection = new PcmoverScrConnection(endpointAddress, callback, callback, Ts);
                }
                else
                {
                    controlConnection = new PcmoverControlWcfConnection(endpointAddress, callback, Ts);
                }
                if (!controlConnection.IsOpen)
                {
                    return null;
                }

                return controlConnection;
            });
        }
            
        public async Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress,
            IDownloadMonitorCallback callback)
        {
            return await Task.Run(() =>
            {
                if (endpointAddress == null)
                {
                    return null;
                }
                    
                IDownloadMonitorConnection downloadConnection;
                if (SchemeHelper.IsScriptConnectionType(endpointAddress.Uri))
                {
                    downloadConnection = new DownloadScrConnection(endpointAddress, callback, null, Ts);
                }
                else
                {
                    downloadConnection = new DownloadMonitorWcfConnection(endpointAddress, callback, Ts);
                }
                if (!downloadConnection.IsOpen)
                {
                    return null;
                }

                return downloadConnection;
            });
        }
            
        public async Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress,
            IPcmoverUnifiedCallback callback)
        {
            return await Task.Run(() =>
            {
                if (endpointAddress == null)
                {
                    return null;
                }
                    
                IPcmoverUnifiedConnection unifiedCallback;
                if (SchemeHelper.IsScriptConnectionType(endpointAddress.Uri))
                {
                    unifiedCallback = new UnifiedScrConnection(endpointAddress, callback, Ts);
                }
                else
                {
                    unifiedCallback = new UnifiedWcfConnection(endpointAddress, callback, Ts);
                }
                if (!unifiedCallback.IsOpen)
                {
                    return null;
                }

                return unifiedCallback;
            });
        }
    }
}
