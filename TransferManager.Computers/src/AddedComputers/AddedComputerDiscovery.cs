using Elretra.PcmoverService.Infrastructure;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.Pcmover.ScriptApi;
using System.ServiceModel;
using System;
using System.Collections.Generic;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Computers.AddedComputers
{

    /// <summary>
    /// This class is used by <see cref="AddComputerViewModel"/> to setup endpoints
    /// for a specific host. If the Host is invalid, then the various endpoints will
    /// be null which can be used to validate the host without actual setting up endpoints.
    /// 
    /// This class implements IDisposable which will remove all setup endpoints from the
    /// <see cref="WcfClient"/> when called.
    /// </summary>
    public class AddedComputerDiscovery : IDisposable
    {
        private readonly IPcmoverWcf _pcmoverWcf;
        private readonly LlTraceSource _ts;

        // The endpoints for discovery if the host is valid
        private PcmoverEndpointAddress _loaderServiceEndpoint;
        private PcmoverEndpointAddress _loaderUiEndpoint;
        private PcmoverEndpointAddress _unifiedEndpoint;

        // Lists of all the endpoints for PCmover
        private List<PcmoverEndpointAddress> _pcmoverEndpoints = new List<PcmoverEndpointAddress>();
        private List<PcmoverEndpointAddress> _downloadEndpoints = new List<PcmoverEndpointAddress>();

        /// <summary>
        /// These flags record which endpoint groups are registered with the client. Remove and
        /// Refresh check them, so keep them in step with the actual add and remove calls.
        /// </summary>
        private bool _loaderEndpointsAdded;
        private bool _pcmoverEndpointsAdded;

        /// <summary>
        /// Gets the host this class is trying to connect to.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Gets a value indicating if we have a valid host or not. This is determined by a successful connection
        /// by WCF to the hosts enpoints.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Constructs the <see cref="AddedComputerDiscovery"/> to be used for adding <see cref="AddedComputerViewModel.ConnectToComputer(RemoteResponseWait)"/>
        /// and for determining if the host has working endpoints for both the loader and PCmover scripting mechanisms.
        /// </summary>
        /// <param name="host">The host we are adding or testing</param>
        /// <param name="connectionType">The connection type we should use</param>
        /// <param name="pcmoverWcf">The WCF client we are working with</param>
        public AddedComputerDiscovery(string host, SchemeHelper.ConnectionType connectionType, IPcmoverWcf pcmoverWcf)
        {
            Host = host;
            _pcmoverWcf = pcmoverWcf;
            _ts = pcmoverWcf.Ts;

            if (SchemeHelper.IsScriptConnectionType(connectionType)) // UPCM transfer
            {
                var factories = new ServiceBindingFactories_Framework();

                // Script connection types other than Secure return here before IsValid is set, so
                // the host stays invalid and no endpoint is resolved.
                if (connectionType != SchemeHelper.ConnectionType.Secure) return;

                var wmiBinding = typeof(WmiBinding);
                factories.Add(new WmiBindingFactory());
                _unifiedEndpoint = GetEndpointAddress(PcmoverEndpointType.Unified, new PcmoverUnifiedEndpoint(factories), wmiBinding);
                // A Secure script host is valid only if its unified endpoint resolves. In this
                // mode the loader, PCmover and download endpoints are never created.
                if (_unifiedEndpoint == null) return;
            }
            else // PCmover transfer
            {
                var factories = new ServiceBindingFactories_Framework();

                var netTcpBinding = typeof(NetTcpBinding);
                _loaderServiceEndpoint = GetEndpointAddress(PcmoverEndpointType.LoaderService, new PcmoverLoaderServiceEndpoint(factories), netTcpBinding);
                // Only the loader service endpoint decides validity in PCmover mode. Any endpoint
                // after it can resolve to null and is still stored, so the lists can hold null
                // entries.
                if (_loaderServiceEndpoint == null) return;

                _loaderUiEndpoint = GetEndpointAddress(PcmoverEndpointType.LoaderUi, new PcmoverLoaderUiEndpoint(factories), netTcpBinding);

                _pcmoverEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.Query, new PcmoverQueryEndpoint(factories), netTcpBinding));
                _pcmoverEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.Monitor, new PcmoverMonitorEndpoint(factories), netTcpBinding));
                _pcmoverEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.Control, new PcmoverControlEndpoint(factories), netTcpBinding));

                _downloadEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.DownloadQuery, new DownloadQueryEndpoint(factories), netTcpBinding));
                _downloadEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.DownloadMonitor, new DownloadMonitorEndpoint(factories), netTcpBinding));
                _downloadEndpoints.Add(GetEndpointAddress(PcmoverEndpointType.DownloadControl, new DownloadControlEndpoint(factories), netTcpBinding));
            }
            // Reached only when the required endpoint for the chosen mode has resolved, or when a
            // PCmover-mode host's loader service endpoint resolved.
            IsValid = true;
        }

        /// <summary>
        /// Creates the endpoints used for determining if a host has a working WCF service
        /// </summary>
        /// <param name="type">The type of endpoint to create</param>
        /// <param name="endpoint">The endpoint that is used to look up its endpoint address string</param>
        /// <param name="bindingType">The binding type to use</param>
        /// <returns></returns>
        private PcmoverEndpointAddress GetEndpointAddress(PcmoverEndpointType type, LlEndpoint endpoint, Type bindingType)
        {
            // Host and Binding are both assigned before EndpointAddress is read. A null address is
            // passed back to the constructor as invalid.
            endpoint.Host = Host;
            endpoint.Binding = endpoint.CreateBindingFromType(bindingType);
            var endpointAddress = endpoint.EndpointAddress;
            if (endpointAddress == null) return null;
            else return new PcmoverEndpointAddress(type, endpointAddress, true);
        }

        /// <summary>
        /// Adds the discovery endpoints to the WCF client so communication to the remote endpoints may be established.
        /// If discovery endpoints are already added nothing happens.
        /// </summary>
        public void AddLoaderEndpoints()
        {
            // The trace is written only on the first add, but the endpoint data is added again on
            // every call. Refresh relies on this to re-register endpoints.
            if (!_loaderEndpointsAdded) _ts.TraceCaller(Host, nameof(AddedComputerDiscovery) + "." + nameof(AddLoaderEndpoints));
            _loaderEndpointsAdded = true;
            // Exactly one mode's fields are set. In script mode both loader fields are null, and
            // in PCmover mode the unified field is null.
            _pcmoverWcf.AddEndpointData(_loaderServiceEndpoint);
            _pcmoverWcf.AddEndpointData(_loaderUiEndpoint);
            _pcmoverWcf.AddEndpointData(_unifiedEndpoint);
        }

        /// <summary>
        /// Removes the discovery endpoints to the WCF client from communication to the remote endpoints.
        /// If endpoints are already removed nothing happens
        /// </summary>
        public void RemoveLoaderEndpoints()
        {
            if (_loaderEndpointsAdded)
            {
                // The flag is cleared before removal, so a second call does nothing.
                _loaderEndpointsAdded = false;
                _ts.TraceCaller(Host, nameof(AddedComputerDiscovery) + "." + nameof(RemoveLoaderEndpoints));
                _pcmoverWcf.RemoveEndpointData(_loaderServiceEndpoint);
                _pcmoverWcf.RemoveEndpointData(_loaderUiEndpoint);
                _pcmoverWcf.RemoveEndpointData(_unifiedEndpoint);
            }
        }

        /// <summary>
        /// Adds the PCmover endpoints to the WCF client so communication to the remote endpoints may be established.
        /// If PCmover endpoints are already added nothing happens.
        /// </summary>
        public void AddPcmoverEndpoints()
        {
            if (!_pcmoverEndpointsAdded) _ts.TraceCaller(Host, nameof(AddedComputerDiscovery) + "." + nameof(AddPcmoverEndpoints));
            _pcmoverEndpointsAdded = true;
            foreach (var endpoint in _pcmoverEndpoints)
                _pcmoverWcf.AddEndpointData(endpoint);
            foreach (var endpoint in _downloadEndpoints)
                _pcmoverWcf.AddEndpointData(endpoint);
        }

        /// <summary>
        /// Removes the PCmover endpoints from the WCF client from communication to the remote endpoints.
        /// If endpoints are already removed nothing happens
        /// </summary>
        public void RemovePcmoverEndpoints()
        {
            if (_pcmoverEndpointsAdded)
            {
                _pcmoverEndpointsAdded = false;
                _ts.TraceCaller(Host, nameof(AddedComputerDiscovery) + "." + nameof(RemovePcmoverEndpoints));
                foreach (var endpoint in _pcmoverEndpoints)
                    _pcmoverWcf.RemoveEndpointData(endpoint);
                foreach (var endpoint in _downloadEndpoints)
                    _pcmoverWcf.RemoveEndpointData(endpoint);
            }
        }
        /// <summary>
        /// Refresh re-adds only the groups still marked as added. Removed groups stay removed.
        /// </summary>
        public void Refresh()
		{
            if (_loaderEndpointsAdded) AddLoaderEndpoints();
            if (_pcmoverEndpointsAdded) AddPcmoverEndpoints();
        }
        #region IDisposable Support
        /// <summary>
        /// This guard makes endpoint removal run at most once, whether it comes from Dispose or
        /// from the finalizer.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Removes all discovery and PCmover endpoints from the <see cref="WcfClient"/>
        /// </summary>
        public void RemoveAllEndpoints()
        {
            // Each remove call does nothing if its group was never added, so this is safe to call
            // in any state.
            RemoveLoaderEndpoints();
            RemovePcmoverEndpoints();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                RemoveAllEndpoints();
                disposedValue = true;
            }
        }

        ~AddedComputerDiscovery()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        /// <summary>
        /// Dispose of the object so it can clean up after itself and release some resources. 
        /// In this case it will remove the endpoints from the WCF client.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // After an explicit Dispose the finalizer does not run, so the endpoints are not
            // removed a second time.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
