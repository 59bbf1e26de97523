/*
 * Builds and opens a duplex WCF client to the unified service, sending traffic through a relay
 * binding derived from the endpoint's URI. The relay behavior must attach to the client endpoint
 * before the client is opened. If it cannot attach, the client is dropped and the connection stays
 * unusable without an exception being stored. Other errors are traced, clear the client and are
 * kept in LastException.
 */
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.PcmoverUnified.Proxies;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;
using System;
using System.ServiceModel;
using System.Security.Principal;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class UnifiedWcfConnection : ConnectionBase<PcmoverUnifiedClient>, IPcmoverUnifiedConnection
    {
        #region IPcmoverUnifiedConnection Members

        public IPcmoverUnified UnifiedInterface => _proxy;
        public string HostName { get; }

        #endregion IPcmoverUnifiedConnection Members

        public UnifiedWcfConnection(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback, LlTraceSource ts)
            : base(ts)
        {
            try
            {
                Ts?.TraceVerbose($"Creating unified WCF connection at {endpointAddress}");
                // This is set from the raw URI first, so a value is present even if later steps
                // fail. It is replaced with the endpoint's host once the relay attaches.
                HostName = endpointAddress.Uri.Host;

                // The callback is wrapped in an instance context so the service can call back into
                // this side over the duplex client.
                var context = new InstanceContext(callback);

                var azureRelay = new AzureWCFRelay();
                // The endpoint derives the binding and address from the URI using relay-aware
                // binding factories.
                var ep = new PcmoverUnifiedEndpoint(new RelayBindingFactories(azureRelay))
                {
                    Uri = endpointAddress.Uri
                };

                _proxy = new PcmoverUnifiedClient(context, ep.Binding, ep.EndpointAddress);

                if (azureRelay.AddBehavior(_proxy.Endpoint))
                {
                    HostName = ep.Host;
                }
                else
                {
                    // Unlike the catch path, this failure leaves LastException unchanged.
                    Ts?.TraceError($"UnifiedWcfConnection construction error: Relay initialization problem with {endpointAddress}");
                    _proxy = null;
                    return;
                }

                // Delegation lets the service use the caller's Windows identity in its own
                // downstream calls. It has to be set before Open, because client credentials
                // cannot be changed once the channel is open.
                _proxy.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;

                _proxy.Open();

            }
            catch (Exception x)
            {
                Ts?.TraceException(x, $"UnifiedWcfConnection constructor for {endpointAddress}");
                _proxy = null;
                this.LastException = x;
            }

        }
    }
}
