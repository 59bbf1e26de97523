/*
 * Wraps a script client so that FinishOpen loads the unified scripts and, only when a callback was
 * supplied, starts collecting events and polling them with the pending-events script. Each polled
 * event goes to ProcessEvent, which parses AvailableContractsChanged data into an enum value for
 * the callback and only traces the rest.
 */
namespace ScriptApi.Unified {
    using System;
    using Elretra.Pcmover.ScriptApi;
    using Elretra.PcmoverUnified.Contracts;
    using Elretra.Tools.Helpers;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Communication class that agregates commonly used methods to communicate with Pcmover
    /// </summary>
    public class UnifiedScriptClientBase : ScriptClientBase {
        /// <summary>
        /// May be null; FinishOpen then skips event collection and polling.
        /// </summary>
        private ITopUnifiedCallback _callback;

        public UnifiedScriptClientBase(Uri uri, ITopUnifiedCallback callback, LlTraceSource ts) : base(uri, ts) {
            _callback = callback;
        }

        #region Script Methods


        protected override void FinishOpen() {
            ChannelBase.DoInvokeScript(UnifiedScripts.IncludeFiles, true);
            ChannelBase.DoInvokeScript(UnifiedScripts.InitUnified, true);
            if (_callback != null) {
                ChannelBase.DoInvokeScript(UnifiedScripts.StartCollectingEvents, true);
                // Set before StartEventPolling so that polling runs the unified pending-events
                // script.
                GetPendingEventsScript = UnifiedScripts.GetPendingEvents;
                StartEventPolling();
            }
        }

        #endregion
        

        #region Helper Methods

        protected override void ProcessEvent(string eventName, string eventData) {
            switch (eventName) {
                case "AvailableContractsChanged": {
                    try {
                        // Enum.Parse is case-sensitive and throws on null or unknown names; the
                        // catch traces the error and the event is dropped.
                        AvailablePcmoverContracts contractsChanged = (AvailablePcmoverContracts)Enum.Parse(typeof(AvailablePcmoverContracts), eventData);
                        _callback.AvailableContractsChanged(contractsChanged);
                    }
                    catch (Exception ex) {
                        Ts.TraceException(ex, "ProcessEvent");
                    }

                    break;
                }
                default: {
                        // Unrecognised events are only traced, never forwarded.
                        Ts.TraceVerbose("Event not supported yet: " + eventName);
                        break;
                }
            }
        }

        #endregion
    }
}
