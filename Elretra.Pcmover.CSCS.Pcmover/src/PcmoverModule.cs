/*
 * Builds one log source and one unified-state wrapper per module object, and creates a
 * PcmoverModuleInstance for each interpreter that asks, so all of those instances share this
 * module's log and state.
 */
using Elretra.Tools.Helpers;
using SplitAndMerge;

namespace Elretra.Pcmover.CSCS.Pcmover
{
    public class PcmoverModule : ICscsModule
    {
        public LlTraceSource Ts { get; } = new LlTraceSource("CSCS.Pcmover");
        public UnifiedStateWrapper UnifiedState { get; }
        public PcmoverModule()
        {
            Ts.EnabledSettingName = "PcmoverLoggingEnabled";
            Ts.PreviousLogFileSettingName = "PcmoverPreviousLogFileSettingName";
            // The counter is read before it is incremented: the first module sees 0 and logs to
            // CSCS.Pcmover.log, while the second sees 1, bumps it to 2 and logs to
            // CSCS.Pcmover2.log.
            var suffix = string.Empty;

            // Assign a unique number to each instance.
            if (_numModules++ != 0)
            {
                suffix = _numModules.ToString();
            }
            Ts.InitLoggingFromAppData(@"Elretra\Pcmover\CSCS.Pcmover" + suffix + ".log");
            UnifiedState = new UnifiedStateWrapper(Ts);
        }



        #region ICscsModule Implementation

        public ICscsModuleInstance CreateInstance(Interpreter interpreter)
        {
            return new PcmoverModuleInstance(this, interpreter);
        }

        public void Terminate()
        {
            Ts.TraceCaller("Terminating PcmoverModule");
        }

        #endregion


        private static int _numModules = 0;
    }
}
