namespace Elretra.Pcmover.CSCS.Pcmover
{
    using Elretra.PcmoverUnified.Service;
    using Elretra.Tools.Helpers;

    /// <summary>
    /// The module's one unified state: the services it finds on this machine, shared by the
    /// unified wrappers of all its interpreters.
    /// </summary>
    public class UnifiedStateWrapper : UnifiedState
    {
        public UnifiedStateWrapper(LlTraceSource ts) : base(ts)
        {
        }
    }
}
