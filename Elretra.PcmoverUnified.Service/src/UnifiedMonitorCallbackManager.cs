/*
 * Extends MonitorCallbackManager for IPcmoverUnifiedCallback with a single state combined over all
 * registered monitor callbacks.
 */
using System.ServiceModel;
using System.ServiceModel.Security;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.PcmoverUnified.Service
{
    public class UnifiedMonitorCallbackManager : MonitorCallbackManager<IPcmoverUnifiedCallback>
    {
       
        /// <summary>
        /// Disable outranks everything, then Enable, else None: [Enable, None, Disable] gives
        /// Disable, [None, Enable] gives Enable, and an empty collection gives None.
        /// </summary>
        public CallbackState RequiredState
        {
            get
            {
                // The scan holds the lock on the MonitorCallbacks collection; code that changes it
                // needs the same lock for this scan to see a consistent set.
                lock (MonitorCallbacks)
                {
                    var state = CallbackState.None;
                    foreach (var mcb in MonitorCallbacks)
                    {
                        if (mcb.State == CallbackState.Disable)
                            return CallbackState.Disable;
                        if (mcb.State == CallbackState.Enable)
                            state = CallbackState.Enable;
                    }
                    return state;                     
                }
            }
        }

		public UnifiedMonitorCallbackManager(LlTraceSource ts) : base(ts)
		{
		}
	}
}
