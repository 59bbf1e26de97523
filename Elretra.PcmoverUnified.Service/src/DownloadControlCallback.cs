/*
 * Forwards notifications from the download service to the unified controller callback. Each
 * explicit IDownloadControlCallback method wraps its call in a lambda and passes it to the
 * download control callback state, which is taken from the shared UnifiedState at construction.
 * Monitor callbacks come from the base class, which receives the same state.
 */
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// Reentrant lets a callback call out to the service again without deadlocking. With no
    /// synchronization context, the calls run on WCF threads.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true,
        UseSynchronizationContext = false,
        ValidateMustUnderstand = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class DownloadControlCallback : DownloadMonitorCallback, IDownloadControlCallback
    {
        readonly ControlCallbackStateData<IPcmoverUnifiedCallback> _dccsd;
        public DownloadControlCallback(UnifiedState unifiedState) : base(unifiedState)
        {
            _dccsd = unifiedState.DownloadCcs;
        }

        void IDownloadControlCallback.DisplayDownloadError(IEnumerable<string> failedPackages)
        {
            _dccsd.CallControlCallback(cb => cb.DisplayDownloadError(failedPackages));
        }

        void IDownloadControlCallback.DownloadCompleted(bool restart)
        {
            _dccsd.CallControlCallback(cb => cb.DownloadCompleted(restart));
        }

        void IDownloadControlCallback.PackageUpdated(DownloadPackage package)
        {
            _dccsd.CallControlCallback(cb => cb.PackageUpdated(package));
        }

        void IDownloadControlCallback.TimeToReboot()
        {
            _dccsd.CallControlCallback(cb => cb.TimeToReboot());
        }
    }
}
