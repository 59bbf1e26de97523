/*
 * Script function that returns a new PcmoverWrapper for the module instance on every call and
 * ignores any script arguments.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using SplitAndMerge;

    internal class GetPcmoverFunction : PcmoverModuleFunction
    {
        public GetPcmoverFunction(PcmoverModuleInstance moduleInstance)
            : base(moduleInstance)
        {
        }

        protected override Variable Evaluate(ParsingScript script)
        {
            return new Variable(new PcmoverWrapper(this._moduleInstance));
        }
    }
}
