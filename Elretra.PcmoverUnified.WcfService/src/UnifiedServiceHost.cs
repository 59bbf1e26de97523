/*
 * Hosts the unified service contracts over a relay host with discovery: the constructor fixes the
 * contract namespace and registers a single unified endpoint in addition to whatever the base host
 * sets up.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Tools.Helpers.Wcf.AzureRelay;

using Elretra.PcmoverUnified.Infrastructure;

namespace Elretra.PcmoverUnified.WcfService
{
    public class UnifiedServiceHost : LlRelayServiceHostWithDiscovery
    {
        public UnifiedServiceHost(object singletonInstance, LlTraceSource ts, AzureWCFRelay azureWcfRelay = null)
            : base(singletonInstance, ts, azureWcfRelay)
        {
            ContractNamespace = "http://pcmover.example/services/unifiedcontracts/v2.0056";

            // The endpoint's bindings come from the shared Support relay, not from the
            // azureWcfRelay argument.
            Endpoints.Add(new PcmoverUnifiedEndpoint(new RelayBindingFactories(Support.AzureWcfRelay)));
        }
    }
}
