namespace ScriptApi.Unified
{
    /// <summary>
    /// Used by the UnifiedScriptClientBase class for all the scripts that call us
    /// </summary>
    public static class UnifiedScripts
    {
        /// <summary>
        /// String used to include .cscs scripts
        /// </summary>
        public static string IncludeFiles = "include(\"Unified.cscs\");";

        /// <summary>
        /// String used to call InitUnified to get files copied to the remote machine(if needed)
        /// </summary>
        public static string InitUnified = "InitUnified();";

        /// <summary>
        /// String used to start collecting events
        /// </summary>
        public static string StartCollectingEvents = "unifiedEvents.StartCollectingEvents();";

        /// <summary>
        /// String used to get pending events
        /// </summary>
        public static string GetPendingEvents = "unifiedEvents.GetPendingEvents();";

        /// <summary>
        /// String used to format and trigger sending events back to Unified
        /// </summary>
        public static string ConfigureMonitorCallbacksUnified = "iTopUnified.ConfigureMonitorCallbacksUnified({0});";

        /// <summary>
        /// String used to Get Available Contracts
        /// </summary>
        public static string GetAvailableContracts = "GetAvailableContracts();";
    }
}
