namespace Elretra.Pcmover.Contracts
{
    public static class PcmoverStateExtensions
    {
        /// <summary>
        /// Allowed from Idle, or after a failed start so that it can be retried. Every other state,
        /// including Initializing, returns false.
        /// </summary>
        public static bool CanInitialize(this PcmoverState state) =>
            state == PcmoverState.Idle || state == PcmoverState.InitializationFailed;

        /// <summary>
        /// InitializationFailed is included so that a failed start can still be shut down.
        /// Initializing and ShuttingDown return false.
        /// </summary>
        public static bool CanShutdown(this PcmoverState state) =>
            state == PcmoverState.Ready || state == PcmoverState.Running || state == PcmoverState.InitializationFailed;

        /// <summary>
        /// True while the engine is up: starting, ready, working or shutting down.
        /// </summary>
        public static bool IsActive(this PcmoverState state) =>
            state == PcmoverState.Initializing || state == PcmoverState.Ready ||
            state == PcmoverState.Running || state == PcmoverState.ShuttingDown;
    }
}
