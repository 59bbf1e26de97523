/*
 * Points the shared loader connection logic at the service flavour: IsService true selects the
 * service endpoint, and this port and base name go into the net.tcp address.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using Elretra.PcmoverLoad.Contracts;
    using Elretra.PcmoverLoad.Proxies;

    public class LoaderServiceWrapper : LoaderWrapper<IPcmoverLoaderService>
    {
        public LoaderServiceWrapper(PcmoverModuleInstance moduleInstance): base(moduleInstance)
        {

        }

        public override bool IsService => true;

        /// <summary>
        /// Must match the port the loader service listens on.
        /// </summary>
        protected override int PcmoverLoaderPort => 29724;
        protected override string BaseName => ContractConstants.BaseNameService;
    }
}
