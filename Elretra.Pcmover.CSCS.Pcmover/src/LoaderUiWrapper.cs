/*
 * UI variant of the loader wrapper. It reports IsService as false, fixes the loader port at 29722
 * and takes its base name from the UI contract constant.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using Elretra.PcmoverLoad.Contracts;
    using Elretra.PcmoverLoad.Proxies;

    public class LoaderUiWrapper : LoaderWrapper<IPcmoverLoaderService>
    {
        public LoaderUiWrapper(PcmoverModuleInstance moduleInstance) : base(moduleInstance)
        {

        }

        public override bool IsService => false;

        protected override int PcmoverLoaderPort => 29722;
        protected override string BaseName => ContractConstants.BaseNameUi;
    }
}
