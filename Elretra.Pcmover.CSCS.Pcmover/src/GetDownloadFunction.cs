/*
 * Script function that returns a new DownloadWrapper for the module instance. Each call gives a
 * separate wrapper with its own proxy, callbacks and event buffer.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using SplitAndMerge;

    internal class GetDownloadFunction : PcmoverModuleFunction
    {
        public GetDownloadFunction(PcmoverModuleInstance moduleInstance)
            : base(moduleInstance)
        {
        }

        protected override Variable Evaluate(ParsingScript script)
        {
            return new Variable(new DownloadWrapper(this._moduleInstance));
        }
    }
}
