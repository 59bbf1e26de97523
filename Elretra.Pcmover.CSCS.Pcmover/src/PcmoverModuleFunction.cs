/*
 * Base class for this module's parser functions. It stores the module instance that each subclass
 * passes to the wrapper it builds.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    using SplitAndMerge;

    internal class PcmoverModuleFunction : ParserFunction
    {
        protected PcmoverModuleInstance _moduleInstance;

        public PcmoverModuleFunction(PcmoverModuleInstance moduleInstance)
        {
            this._moduleInstance = moduleInstance;
        }
    }
}
