/*
 * Script function that returns a new UnifiedClientWrapper on every call. It is built from the
 * module instance and the module's UnifiedState, read at the moment of the call.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using SplitAndMerge;

    internal class GetUnifiedFunction : PcmoverModuleFunction
    {
        public GetUnifiedFunction(PcmoverModuleInstance moduleInstance)
            : base(moduleInstance)
        {
        }

        protected override Variable Evaluate(ParsingScript script)
        {
            return new Variable(new UnifiedClientWrapper(this._moduleInstance, _moduleInstance.Module.UnifiedState));
        }
    }
}
