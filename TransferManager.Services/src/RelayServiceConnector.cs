/*
 * Gives a single relay-backed PcmoverUnifiedClient for one host as both the PCmover control and
 * the download control channel. The host name is fixed by the constructor, and
 * ConnectToPcmoverControl accepts only service-bus addresses on that host. It builds and opens the
 * client and keeps it with its callback for reuse. ConnectToDownloadControl only reuses that
 * client: it wires download callbacks into the shared callback object, so it must be called after
 * a successful ConnectToPcmoverControl. A failed call closes the client and clears it, so the next
 * control request builds a new one.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.PcmoverUnified.Proxies;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using PCmover.Infrastructure;

namespace TransferManager.Services
{
    internal class RelayServiceConnector : IConnectToService
    {
        /// <summary>
        /// Host of the address the connector was made for; a null address leaves it null, and then
        /// no later address can match it.
        /// </summary>
        private string HostName { get; set; }
        private readonly LlTraceSource _ts;
        private PcmoverUnifiedClient _client;
        private PcmoverUnifiedCallback _callback;

        public RelayServiceConnector(EndpointAddress endpointAddress, LlTraceSource ts)
        {
            HostName = endpointAddress?.Uri?.Host;
            _ts = ts;
        }

        public IPcmoverControl ConnectToPcmoverControl(EndpointAddress endpointAddress, IPcmoverControlCallback callback)
        {
            if (endpointAddress?.Uri == null)
            {
                return null;
            }

            if (endpointAddress.Uri.Host != HostName)
            {
                return null;
            }

            if (endpointAddress.Uri.Scheme != LlEndpoint.UriSchemeServiceBus)
            {
                return null;
            }

            // Reuses the existing client only while it still answers. A failed call aborts it and
            // a new one is built below.
            if (_client != null)
            {
                try
                {
                    // Check whether or not we are ready
                    AvailablePcmoverContracts contracts = _client.GetAvailableContracts();
                    if (contracts.HasFlag(AvailablePcmoverContracts.Pcmover))
                    {
                        return _client;
                    }

                    // The client is kept even when the Pcmover contract is not ready yet, so a
                    // later call can check it again.
                    return null;
                }
                catch (Exception)
                {
                    _client.Abort();
                    _client = null;
                }
            }

            try
            {
                // The control callback is passed in two places, and the download slots stay null
                // until ConnectToDownloadControl fills them.
                _callback =
                    new PcmoverUnifiedCallback(null, callback, callback, null, null);
                InstanceContext ctx = new InstanceContext(_callback);
                AzureWCFRelay relay = new AzureWCFRelay(null);
                var relayBindingFactory = new RelayBindingFactories(relay);
                PcmoverUnifiedEndpoint endpoint = new PcmoverUnifiedEndpoint(relayBindingFactory) { Uri = endpointAddress.Uri };
                if (endpoint.Binding != null && endpoint.IsValidContract)
                {
                    _client = new PcmoverUnifiedClient(ctx, endpoint.Binding, endpointAddress);
                    // When the relay behaviour cannot be added, both the client and the callback
                    // are cleared, so the method returns null below.
                    if (!relay.AddBehavior(_client.Endpoint))
                    {
                        _ts.TraceCaller(TraceEventType.Error,
                            $"Relay not set up correctly for {endpointAddress}");
                        _client = null;
                        _callback = null;
                    }
                }

                if (_client == null)
                {
                    return null;
                }

                // Make sure we have delegation
                _client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
                _client.Open();
                AvailablePcmoverContracts contracts = _client.GetAvailableContracts();
                if (contracts.HasFlag(AvailablePcmoverContracts.Pcmover))
                {
                    return _client;
                }
            }
            catch (Exception e)
            {
                _ts.TraceException(e, nameof(ConnectToPcmoverControl));
            }

            // Reached after an exception or when the Pcmover contract is missing. Close is wrapped
            // in trycatch because a faulted client can throw on close.
            CodeHelper.trycatch(() => _client?.Close());
            _client = null;
            return null;
        }
        /// <summary>
        /// Needs both _client and _callback from an earlier ConnectToPcmoverControl. No new client
        /// is created here.
        /// </summary>
        public IDownloadControl ConnectToDownloadControl(IDownloadControlCallback callback)
        {
            if (_client == null)
            {
                return null;
            }

            if (_callback == null)
            {
                return null;
            }
            try
            {
                // Check whether or not we are ready
                AvailablePcmoverContracts contracts = _client.GetAvailableContracts();
                if (contracts.HasFlag(AvailablePcmoverContracts.Download))
                {
                    _callback.SetDownloadCallbacks(callback, callback);
                    return _client;
                }

                // The client is kept when only the Download contract is missing.
                return null;
            }
            catch (Exception e)
            {
                _ts.TraceException(e, nameof(ConnectToDownloadControl));
            }

            CodeHelper.trycatch(() => _client?.Close());
            _client = null;
            return null;
        }
    }
}
