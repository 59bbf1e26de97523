/*
 * Receives download status callbacks from the download control connection and passes each one on
 * unchanged to the download monitor manager that the shared unified state created.
 */
using Elretra.Service.Infrastructure;
using System.ServiceModel;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// Having no synchronization context means callbacks run on WCF threads, and reentrant mode
    /// allows outgoing calls while a callback is being handled.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false, ValidateMustUnderstand = true, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        UnifiedMonitorCallbackManager _dmcm;
        public DownloadMonitorCallback(UnifiedState unifiedState)
        {
            _dmcm = unifiedState.DownloadMcm;
        }

        /// <summary>
        /// Status is broadcast to all monitoring clients through the download monitor manager.
        /// </summary>
        void IDownloadMonitorCallback.DownloadStatusChanged(DownloadStatusInfo statusInfo)
        {
            _dmcm.Call(cb => cb.DownloadStatusChanged(statusInfo), false);
        }
    }
}
