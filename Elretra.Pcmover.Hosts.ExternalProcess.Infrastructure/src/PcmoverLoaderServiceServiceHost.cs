using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    /// <summary>
    /// PCmover Loader service host.
    /// </summary>
    public class PcmoverLoaderServiceServiceHost : LlServiceHostWithDiscovery
    {
        /// <summary>
        /// Initialize new instance of <see cref="PcmoverLoaderServiceServiceHost"/>.
        /// </summary>
        /// <param name="singletonInstance">Service instance.</param>
        /// <param name="ts">Tracer.</param>
        public PcmoverLoaderServiceServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            // Change namespace to import new contracts.
            this.ContractNamespace = "http://elretra.com/services/pcmoverloadercontracts/v2.0056";

            // Add one endpoint.
            this.Endpoints.Add(
                new PcmoverLoaderServiceEndpoint(
                    new ServiceBindingFactories_Framework()));
        }
    }
}
