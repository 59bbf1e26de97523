/*
 * Tracks the local PCmover, download and loader services found by WCF UDP discovery and keeps one
 * lazily opened WCF client to each. Discovery callbacks filter found or lost endpoints and store
 * their addresses through setters. The setters drop any client bound to a changed address and
 * report changes in the set of available contracts to unified callbacks. The client getters reuse
 * an open client or build, open and cache a new one against the current address, turning failures
 * into faults. All endpoint and client state is read and changed under one shared lock.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Security.Principal;
using Elretra.Tools.Helpers;
using Elretra.Discovery.Infrastructure;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.Pcmover.Proxies;
using Elretra.Service.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverLoad.Proxies;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// OnEndpointFound and OnEndpointLost below override the discovery hooks of DiscoveryCustomer
    /// and are the only writers of the endpoint addresses.
    /// </summary>
    public class UnifiedState : DiscoveryCustomer
    {
        #region Download

        UnifiedEndpointAddress _downloadEndpoint;
        /// <summary>
        /// Null means no download service is known. Setting a different address drops the cached
        /// client through the DownloadClient setter, which closes it, so the next DownloadClient
        /// read connects to the new address.
        /// </summary>
        UnifiedEndpointAddress DownloadEndpoint
        {
            get { return _downloadEndpoint; }
            set
            {
                lock (_connectionChangeLock)
                {
                    // Compares addresses, not objects, so rediscovering the same download service
                    // does not drop a working connection.
                    if (_downloadEndpoint?.Address != value?.Address)
                    {
                        var oldEndpoint = _downloadEndpoint;
                        _downloadEndpoint = value;
                        DownloadClient = null;
                        if (value == null)
                            Ts.TraceCaller($"Removing {oldEndpoint}");
                        else
                            Ts.TraceCaller(value.ToString());
                        // Replacing one known address with another keeps the DownloadControl flag
                        // set, so only a change between null and non-null actually notifies
                        // callbacks.
                        OnAvailableContractsChanged();
                    }
                }
            }
        }

        IDownloadControlCallback _downloadControlCallback;
        /// <summary>
        /// Created on first read and reused afterwards, so every download client built below shares
        /// one callback object. It is passed to the InstanceContext so the download service can
        /// call back over the duplex channel.
        /// </summary>
        public virtual IDownloadControlCallback DownloadControlCallback
        {
            get
            {
                if(_downloadControlCallback == null)
                {
                    _downloadControlCallback = new DownloadControlCallback(this);
                }
                return _downloadControlCallback;
            }
        }

        DownloadControlClient _downloadClient;
        public virtual DownloadControlClient DownloadClient
        {
            get
            {
                // Held from the check to the store, so two calls cannot each build a client
                // and close or drop the other's.
                lock (_connectionChangeLock)
                {
                    // Read once into a local so the check and the return act on the same instance.
                    var client = _downloadClient;

                    // A cached client in any state other than Opened, such as Faulted or Closed
                    // after the service went away, cannot carry calls. It is discarded here so
                    // that a fresh one is built below.
                    if (client != null && client.State != CommunicationState.Opened)
                    {
                        DownloadClient = null; //to close it properly and all that
                        client = null;
                    }

                    if(client == null)
                    {
                        EndpointAddress endpointAddress = null;
                        try
                        {
                            lock(_connectionChangeLock)
                            {
                                // With no known download endpoint this dereference throws, and the
                                // catch below reports that as a connection fault like any other
                                // failure.
                                endpointAddress = _downloadEndpoint.Address;
                                Ts.TraceVerbose($"Creating Download Control connection at {endpointAddress}");
                                var endpoint = new Elretra.PcmoverService.Infrastructure.DownloadControlEndpoint(new Tools.Helpers.Wcf.ServiceBindingFactories_Framework()) { Uri = endpointAddress.Uri };
                                client = new DownloadControlClient(new InstanceContext(this.DownloadControlCallback), endpoint.Binding, endpoint.EndpointAddress);
                                // Delegation lets the service act with the caller's Windows
                                // identity, including toward further remote resources.
                                client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                                client.Open();

                                // Cached only after Open succeeds, so a client that failed to open
                                // is never stored.
                                _downloadClient = client;
                            }
                        }
                        catch (Exception ex)
                        {
                            Ts.TraceException(ex);
                            // Cleared so that the next read starts a fresh connection attempt
                            // instead of returning a half-built client.
                            _downloadClient = null;
                            string message = $"{ex.GetType().ToString()} trying to connect to Download Control at {endpointAddress}: {ex.Message}";
                            // Converts every failure into a typed fault carrying the exception
                            // type, address and message, so it reaches a WCF caller as a fault.
                            throw new FaultException<InvalidOperationException>(new InvalidOperationException(message), message);
                        }
                    }

                    return client;
                }
            }
            set
            {
                lock (_connectionChangeLock)
                {
                    var client = _downloadClient;

                    // Assigning the same instance, or assigning anything when nothing is cached,
                    // closes nothing. Any other assignment closes the previous client first, so at
                    // most one download client is held.
                    if ((value != client) && (client != null))
                        CloseClient(client);

                    _downloadClient = value;
                }
            }
        }

        #endregion

        #region Loader

        UnifiedEndpointAddress _loaderServiceEndpoint;
        /// <summary>
        /// True when the cached loader client was opened against the loader service, false when it
        /// was opened against a UI loader. The endpoint setters use it to drop the client only when
        /// the kind of endpoint it depends on changes.
        /// </summary>
        bool _isClientUsingService;
        UnifiedEndpointAddress LoaderServiceEndpoint
        {
            get { return _loaderServiceEndpoint; }
            set
            {
                lock (_connectionChangeLock)
                {
                    if (_loaderServiceEndpoint?.Address != value?.Address)
                    {
                        var oldEndpoint = _loaderServiceEndpoint;
                        _loaderServiceEndpoint = value;
                        // Example: with a UI loader in use, a new service address leaves the open
                        // UI client alone and only updates the available contracts.
                        if (_isClientUsingService)
                            LoaderClient = null;
                        if (value == null)
                            Ts.TraceCaller($"Removing {oldEndpoint}");
                        else
                            Ts.TraceCaller(value.ToString());
                        OnAvailableContractsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Stores a discovered UI loader address in the pipe-and-TCP pair. Only when the pair
        /// reports a change does it drop a UI-bound client and re-check the available contracts. A
        /// service-bound client is kept here and is swapped out by the LoaderClient getter on its
        /// next read.
        /// </summary>
        void SetLoaderUiEndpoint(EndpointAddress endpointAddress)
        {
            lock(_connectionChangeLock)
            {
                if(_loaderUiDoubleEndpoint.SetEndpoint(endpointAddress))
                {
                    if (!_isClientUsingService)
                        LoaderClient = null;
                    Ts.TraceCaller(endpointAddress.ToString());
                    OnAvailableContractsChanged();
                }
            }
        }

        /// <summary>
        /// Mirror of SetLoaderUiEndpoint for a lost address. Nothing happens unless the pair
        /// actually held that address.
        /// </summary>
        void RemoveLoaderUiEndpoint(EndpointAddress endpointAddress)
        {
            lock (_connectionChangeLock)
            {
                if(_loaderUiDoubleEndpoint.RemoveEndpoint(endpointAddress))
                {
                    if (!_isClientUsingService)
                        LoaderClient = null;
                    Ts.TraceCaller($"Removing {endpointAddress}");
                    OnAvailableContractsChanged();
                }
            }
        }

        protected virtual IPcmoverLoaderBase LoaderBase { get; set; }

        /// <summary>
        /// Returns an open loader client and prefers a UI loader over the loader service. A stale
        /// client is discarded, and a service client is replaced once any UI endpoint is known. A
        /// new client is opened by trying the UI pipe address, then the UI TCP address, then the
        /// service address.
        /// </summary>
        public IPcmoverLoaderBase LoaderClient
        {
            get
            {
                lock (_connectionChangeLock)
                {
                    IPcmoverLoaderBase client = LoaderBase;

                    if(client != null)
                    {
                        var commObj = client as ICommunicationObject;
                        if (commObj != null && commObj.State != CommunicationState.Opened)
                        {
                            Ts.TraceInformation($"While retrieving LoaderClient, the old client was {commObj.State}");
                            LoaderBase = null; //to close it properly and all that
                            client = null;
                        }
                    }

                    // Example: the service loader was opened first and a UI loader is discovered
                    // later. The next read closes the service client and reconnects through the UI
                    // endpoints below.
                    if (client != null && _isClientUsingService && _loaderUiDoubleEndpoint.Endpoint != null)
                    {
                        Ts.TraceInformation("Switch from Service loader to Ui loader");
                        CloseClient(client);
                        LoaderBase = null;
                        client = null;
                    }

                    if (client == null)
                    {
                        EndpointAddress endpointAddress = null;
                        try
                        {
                            if (_loaderUiDoubleEndpoint.Endpoint != null)
                            {
                                // Pipe is tried first. Its failure is only traced when a TCP
                                // address remains to fall back on; otherwise it propagates to the
                                // outer catch and becomes a fault.
                                try
                                {
                                    client = OpenLoaderUi(_loaderUiDoubleEndpoint.PipeEndpoint);
                                }
                                catch (Exception ex)
                                {
                                    if (_loaderUiDoubleEndpoint.TcpEndpoint == null)
                                        throw;
                                    Ts.TraceException(ex);
                                }
                                // Also reached when no pipe address is known, since OpenLoaderUi
                                // returns null for a null address instead of throwing.
                                if (client == null)
                                    client = OpenLoaderUi(_loaderUiDoubleEndpoint.TcpEndpoint);
                                // When neither UI address opened a client, the flag keeps its old
                                // value and the null client leads to the fault below.
                                if (client != null)
                                {
                                    _isClientUsingService = false;
                                    Ts.TraceInformation("UI Loader in use");
                                }
                            }
                            else if (_loaderServiceEndpoint != null)
                            {
                                endpointAddress = _loaderServiceEndpoint.Address;
                                Ts.TraceVerbose($"Creating loader connection at {endpointAddress}");
                                var endpoint = new Elretra.PcmoverLoader.Infrastructure.PcmoverLoaderServiceEndpoint(new Tools.Helpers.Wcf.ServiceBindingFactories_Framework()) { Uri = endpointAddress.Uri };
                                var loaderClient = new PcmoverLoaderClient<IPcmoverLoaderUi>(endpoint.Binding, endpoint.EndpointAddress);
                                loaderClient.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                                loaderClient.Open();
                                client = loaderClient;

                                _isClientUsingService = true;
                                Ts.TraceInformation("Service Loader in use");
                            }
                            // Also stores null when no loader endpoint of either kind was known,
                            // which is then reported by the check below.
                            LoaderBase = client;
                        }
                        catch (Exception ex)
                        {
                            Ts.TraceException(ex);
                            LoaderBase = null;
                            string message = $"{ex.GetType().ToString()} trying to connect to Loader at {endpointAddress}: {ex.Message}";
                            throw new FaultException<InvalidOperationException>(new InvalidOperationException(message), message);
                        }

                        // Reached when there is neither a UI loader address nor a service address.
                        if (client == null)
                        {
                            var message = "LoaderClient requested with no loader available";
                            Ts.TraceError(message);
                            throw new FaultException<InvalidOperationException>(new InvalidOperationException(message), message);
                        }
                    }
                    return client;
                }
            }
            // Private, so only this class replaces or clears the loader client. Replacing it
            // closes the previous one unless it is the same instance.
            private set
            {
                lock (_connectionChangeLock)
                {
                    var client = LoaderBase;

                    if ((value != client) && (client != null))
                    {
                        Ts.TraceInformation("Closing old loader client because we are setting a new value");
                        CloseClient(client);
                    }

                    LoaderBase = value;
                }
            }
        }

        /// <summary>
        /// Returns null for a missing address so the caller can move on to the next transport.
        /// Otherwise it builds and opens a client with the UI loader binding, using the same
        /// delegation setting as the service client.
        /// </summary>
        IPcmoverLoaderBase OpenLoaderUi(EndpointAddress endpointAddress)
        {
            if (endpointAddress == null)
                return null;
            Ts.TraceVerbose($"Creating loader connection at {endpointAddress}");
            var endpoint = new Elretra.PcmoverLoader.Infrastructure.PcmoverLoaderUiEndpoint(new Tools.Helpers.Wcf.ServiceBindingFactories_Framework()) { Uri = endpointAddress.Uri };
            var client = new PcmoverLoaderClient<IPcmoverLoaderUi>(endpoint.Binding, endpoint.EndpointAddress);
            client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
            client.Open();
            return client;
        }
        /// <summary>
        /// Holds the UI loader's pipe and TCP addresses. Its Endpoint being non-null is the test
        /// this class uses for whether a UI loader is known.
        /// </summary>
        PipeAndTcpEndpoint _loaderUiDoubleEndpoint = new PipeAndTcpEndpoint();
        #endregion

        #region PCmover

        UnifiedEndpointAddress _pcmoverEndpoint;
        UnifiedEndpointAddress PcmoverEndpoint
        {
            get { return _pcmoverEndpoint; }
            set
            {
                lock (_connectionChangeLock)
                {
                    // Compares addresses, not objects, as for the download service.
                    if (_pcmoverEndpoint?.Address != value?.Address)
                    {
                        var oldEndpoint = _pcmoverEndpoint;
                        _pcmoverEndpoint = value;
                        // Closes the cached PCmover client so the next PcmoverClient read connects
                        // to the new address, or faults when the address is now null.
                        PcmoverClient = null;
                        if (value == null)
                           Ts.TraceCaller($"Removing {oldEndpoint}");
                        else
                            Ts.TraceCaller(value.ToString());
                        OnAvailableContractsChanged();
                    }
                }
            }
        }

        IPcmoverControlCallback _pcmoverControlCallback;
        /// <summary>
        /// Created once and shared by every PCmover client built below, so the service calls back
        /// into one object across reconnects.
        /// </summary>
        public virtual IPcmoverControlCallback PcmoverControlCallback
        {
            get
            {
                if (_pcmoverControlCallback == null)
                {
                    _pcmoverControlCallback = new PcmoverControlCallback(this);
                }
                return _pcmoverControlCallback;
            }
        }

        protected virtual PcmoverControlClient PcmoverControlProxy { get; set; }

        public PcmoverControlClient PcmoverClient
        {
            get
            {
                // Held from the check to the store, as for the download client.
                lock (_connectionChangeLock)
                {
                    var client = PcmoverControlProxy;

                    // As with the download client, a client that is not Opened cannot carry calls
                    // and is replaced by a new one.
                    if (client != null && client.State != CommunicationState.Opened)
                    {
                        PcmoverClient = null; //to close it properly and all that
                        client = null;
                    }

                    if (client == null)
                    {
                        EndpointAddress endpointAddress = null;
                        try
                        {
                            lock (_connectionChangeLock)
                            {
                                // Throws when no PCmover endpoint is known, and the catch reports
                                // that as a connection fault.
                                endpointAddress = _pcmoverEndpoint.Address;
                                Ts.TraceVerbose($"Creating PCmover Control connection at {endpointAddress}");
                                var endpoint = new Elretra.PcmoverService.Infrastructure.PcmoverControlEndpoint(new Tools.Helpers.Wcf.ServiceBindingFactories_Framework()) { Uri = endpointAddress.Uri };
                                client = new PcmoverControlClient(new InstanceContext(this.PcmoverControlCallback), endpoint.Binding, endpoint.EndpointAddress);
                                client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                                client.Open();

                                // Stored only after Open succeeds, so a failed attempt leaves
                                // nothing cached.
                                PcmoverControlProxy = client;
                            }
                        }
                        catch (Exception ex)
                        {
                            Ts.TraceException(ex);
                            PcmoverControlProxy = null;
                            string message = $"{ex.GetType().ToString()} trying to connect to PCmover at {endpointAddress}: {ex.Message}";
                            throw new FaultException<InvalidOperationException>(new InvalidOperationException(message), message);
                        }
                    }

                    return client;
                }
            }
            private set
            {
                lock (_connectionChangeLock)
                {
                    var client = PcmoverControlProxy;

                    if ((value != client) && (client != null))
                        CloseClient(client);

                    PcmoverControlProxy = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Separate control callback state for the PCmover and download paths.
        /// DownloadControlCallback forwards its calls through DownloadCcs.
        /// </summary>
        public ControlCallbackStateData<IPcmoverUnifiedCallback> PcmoverCcs { get; }
        public ControlCallbackStateData<IPcmoverUnifiedCallback> DownloadCcs { get; }
        public UnifiedMonitorCallbackManager PcmoverMcm { get; }
        public UnifiedMonitorCallbackManager DownloadMcm { get; }
        /// <summary>
        /// Guards every endpoint field, every cached client and _isClientUsingService. The getters
        /// and setters nest it, which Monitor allows on the same thread.
        /// </summary>
        object _connectionChangeLock = new object();

        #region Infrastructure
        /// <summary>
        /// The managers are created before discovery starts, because endpoint callbacks raised once
        /// FindAsync runs reach OnAvailableContractsChanged, which uses UnifiedMcm.
        /// </summary>
        public UnifiedState(LlTraceSource ts) : base(ts)
        {
            PcmoverCcs = new ControlCallbackStateData<IPcmoverUnifiedCallback>(this) { ControllerName = "PCmoverController" };
            DownloadCcs = new ControlCallbackStateData<IPcmoverUnifiedCallback>(this) { ControllerName = "DownloadController" };
            PcmoverMcm = new UnifiedMonitorCallbackManager(Ts);
            DownloadMcm = new UnifiedMonitorCallbackManager(Ts);
            UnifiedMcm = new MonitorCallbackManager<IPcmoverUnifiedCallback>(Ts);
            AddDiscoveryMethod(new WcfUdpDiscoveryMethod(this));
            FindAsync();
        }

        /// <summary>
        /// Builds a flag set from which endpoints are currently known. Example: with a UI loader
        /// and PCmover known but no download or loader service, the result is LoaderUi |
        /// PcmoverControl.
        /// </summary>
        public AvailablePcmoverContracts AvailableContracts
        {
            get
            {
                var ac = AvailablePcmoverContracts.None;
                lock (_connectionChangeLock)
                {
                    if (LoaderServiceEndpoint != null)
                        ac |= AvailablePcmoverContracts.LoaderService;
                    if (_loaderUiDoubleEndpoint.Endpoint != null)
                        ac |= AvailablePcmoverContracts.LoaderUi;
                    if (PcmoverEndpoint != null)
                        ac |= AvailablePcmoverContracts.PcmoverControl;
                    if (DownloadEndpoint != null)
                        ac |= AvailablePcmoverContracts.DownloadControl;
                }
                return ac;
            }
        }

        /// <summary>
        /// Last flag set reported to callbacks, used to suppress repeats.
        /// </summary>
        AvailablePcmoverContracts _prevContracts;

        /// <summary>
        /// Called from the endpoint setters while they hold the lock. Callbacks are notified only
        /// when the computed flags differ from the last reported set, so an address swap within one
        /// kind stays silent.
        /// </summary>
        void OnAvailableContractsChanged()
        {
            var availableContracts = AvailableContracts;
            if(availableContracts != _prevContracts)
            {
                _prevContracts = availableContracts;
                Ts.TraceInformation(availableContracts.ToString());
                UnifiedMcm.Call(cb => cb.AvailableContractsChanged(availableContracts), false);
            }
        }

        public MonitorCallbackManager<IPcmoverUnifiedCallback> UnifiedMcm { get; }

        /// <summary>
        /// A faulted channel is aborted rather than closed, because Close on a faulted WCF channel
        /// throws. Both calls run through CodeHelper.trycatch with the trace source. Objects that
        /// are not communication objects are left alone.
        /// </summary>
        void CloseClient(object client)
        {
            var commObj = client as ICommunicationObject;
            if (commObj != null)
            {
                CodeHelper.trycatch(Ts, () =>
                {
                    if (commObj.State == CommunicationState.Faulted)
                        commObj.Abort();
                    else
                        commObj.Close();
                });
            }
        }

        /// <summary>
        /// Routes a non-UI address, or null to clear it, to the matching endpoint setter. LoaderUi
        /// addresses are handled by SetLoaderUiEndpoint and RemoveLoaderUiEndpoint in the discovery
        /// handlers, so that case changes nothing here.
        /// </summary>
        void SetEndpoint(UnifiedEndpointType endpointType, UnifiedEndpointAddress uea)
        {
            switch (endpointType)
            {
                case UnifiedEndpointType.LoaderService:
                    LoaderServiceEndpoint = uea;
                    break;
                case UnifiedEndpointType.LoaderUi:
                    break;
                case UnifiedEndpointType.PcmoverControl:
                    PcmoverEndpoint = uea;
                    break;
                case UnifiedEndpointType.DownloadControl:
                    DownloadEndpoint = uea;
                    break;
            }
        }

        /// <summary>
        /// Accepts only net.pipe or net.tcp endpoints whose host matches the local machine name,
        /// compared without regard to case, and which form a valid UnifiedEndpointAddress. Anything
        /// else yields null and is ignored, including null metadata, which leaves the scheme null.
        /// Example: a net.tcp address on another machine returns null.
        /// </summary>
        static UnifiedEndpointAddress GetUnifiedEndpointAddress(EndpointDiscoveryMetadata edm)
        {
            var uri = edm?.Address.Uri;
            var scheme = uri?.Scheme;
            if (scheme != Uri.UriSchemeNetPipe && scheme != Uri.UriSchemeNetTcp)
                return null;
            if (string.Compare(uri.Host, NetworkHelper.LocalHostName, true) != 0)
                return null;
            var uea = new UnifiedEndpointAddress(edm);
            if (!uea.IsValid)
                return null;
            return uea;
        }

        /// <summary>
        /// Non-UI services are taken only over net.pipe, so a net.tcp announcement of the same
        /// service is ignored. UI loader endpoints are taken over either transport.
        /// </summary>
        protected override void OnEndpointFound(EndpointDiscoveryMetadata edm)
        {
            Ts.TraceCaller(System.Diagnostics.TraceEventType.Verbose, edm.GetFriendlyName());
            var uea = GetUnifiedEndpointAddress(edm);
            if (uea != null)
            {
                if(uea.Type == UnifiedEndpointType.LoaderUi)
                {
                    SetLoaderUiEndpoint(uea.Address);
                }
                else if (uea.Address.Uri.Scheme == Uri.UriSchemeNetPipe)
                {
                    SetEndpoint(uea.Type, uea);
                }
            }
        }

        /// <summary>
        /// A non-UI slot is cleared only when the lost pipe address equals one currently held.
        /// Losing a TCP announcement or a stale address therefore leaves a live endpoint in place.
        /// </summary>
        protected override void OnEndpointLost(EndpointDiscoveryMetadata edm)
        {
            Ts.TraceCaller(System.Diagnostics.TraceEventType.Verbose, edm.GetFriendlyName());
            var uea = GetUnifiedEndpointAddress(edm);
            if (uea != null)
            {
                if (uea.Type == UnifiedEndpointType.LoaderUi)
                {
                    RemoveLoaderUiEndpoint(uea.Address);
                }
                else if (uea.Address.Uri.Scheme == Uri.UriSchemeNetPipe &&
                    new[] { LoaderServiceEndpoint, PcmoverEndpoint, DownloadEndpoint }.Any(e => e?.Address == uea.Address))
                {
                    SetEndpoint(uea.Type, null);
                }
            }
        }

        #endregion

    }
}
