/*
 * Receives IPcmoverMonitorCallback notifications and passes each to the
 * UnifiedMonitorCallbackManager taken from UnifiedState, wrapping the call as a lambda on
 * IPcmoverUnifiedCallback. Every event follows the same pattern and differs only in the flag given
 * as Call's second argument.
 */
using System.ServiceModel;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// Same callback behaviour as the derived control callback, so both kinds of event are
    /// dispatched reentrantly and off any synchronization context.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true,
        UseSynchronizationContext = false,
        ValidateMustUnderstand = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant)]
	public class PcmoverMonitorCallback : IPcmoverMonitorCallback
	{
		private readonly UnifiedMonitorCallbackManager _pmcm;

		/// <summary>
		/// Holds the UnifiedState passed to the constructor and is visible to derived classes.
		/// </summary>
		protected UnifiedState _state;

        public PcmoverMonitorCallback(UnifiedState unifiedState)
        {
            _state = unifiedState;
            _pmcm = unifiedState.PcmoverMcm;
        }

        void IPcmoverMonitorCallback.ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.ActivityChanged(activityInfo, change), false);
        }

        void IPcmoverMonitorCallback.ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            // ActivityProgress is the only event here that passes true as Call's second argument;
            // the other six pass false.
            _pmcm.Call(cb => cb.ActivityProgress(activityInfo, progressInfo), true);
        }

        void IPcmoverMonitorCallback.MachineChanged(MachineData machineData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.MachineChanged(machineData, change), false);
        }

        void IPcmoverMonitorCallback.PcmoverStatusChanged(PcmoverStatusInfo statusInfo)
        {
            _pmcm.Call(cb => cb.PcmoverStatusChanged(statusInfo), false);
        }

        void IPcmoverMonitorCallback.PublicPropertyChanged(string key, string value)
        {
            _pmcm.Call(cb => cb.PublicPropertyChanged(key, value), false);
        }

        void IPcmoverMonitorCallback.TaskChanged(PcmTaskData taskData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.TaskChanged(taskData, change), false);
        }

        void IPcmoverMonitorCallback.TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change)
        {
            _pmcm.Call(cb => cb.TransferMethodChanged(transferMethodData, change), false);
        }
	}
}
