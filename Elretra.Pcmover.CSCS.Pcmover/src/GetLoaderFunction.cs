/*
 * Script function that returns a new loader wrapper for the module instance, ignoring any script
 * arguments. The service or UI variant is chosen by the flag fixed at construction, so each
 * registered instance always yields the same kind.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using SplitAndMerge;

    internal class GetLoaderFunction : PcmoverModuleFunction
    {
        private bool _isService;

        public GetLoaderFunction(PcmoverModuleInstance moduleInstance, bool isLoaderService)
            : base(moduleInstance)
        {
            _isService = isLoaderService;
        }

        protected override Variable Evaluate(ParsingScript script)
        {
            if (this._isService)
            {
                return new Variable(new LoaderServiceWrapper(this._moduleInstance));
            }
            else
            {
                return new Variable(new LoaderUiWrapper(this._moduleInstance));
            }
        }
    }
}
