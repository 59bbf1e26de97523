/*
 * Routes callbacks from one duplex service session to up to five separate handler objects, one per
 * callback interface. The service sees a single callback object that implements all of them, and
 * each explicit interface method passes its arguments unchanged to the matching stored handler.
 * Handlers are given in the constructor, and only the two download handlers can be swapped later
 * through SetDownloadCallbacks. A handler left null makes its calls vanish without error.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;

namespace Elretra.PcmoverUnified.Contracts
{
    /// <summary>
    /// WCF dispatches these callbacks on its own threads rather than a captured synchronization
    /// context, so handlers that touch UI must marshal the work themselves. Reentrant concurrency
    /// lets a callback arrive while the client is in the middle of a call on the same channel.
    /// Exception details thrown by a handler are included in faults sent back to the service.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true,
        UseSynchronizationContext = false,
        ValidateMustUnderstand = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class PcmoverUnifiedCallback : IPcmoverUnifiedCallback,
        ITopUnifiedCallback,
        IPcmoverControlCallback,
        IPcmoverMonitorCallback,
        IDownloadControlCallback,
        IDownloadMonitorCallback
    {
        /// <summary>
        /// Forwarding targets, one per interface. Any of them may be null; every forwarder below
        /// uses a null-conditional call, so a missing handler simply ignores that group of
        /// notifications.
        /// </summary>
        private ITopUnifiedCallback _topUnifiedCallback;
        private IPcmoverControlCallback _pcmoverControlCallback;
        private IPcmoverMonitorCallback _pcmoverMonitorCallback;
        private IDownloadControlCallback _downloadControlCallback;
        private IDownloadMonitorCallback _downloadMonitorCallback;

        /// <summary>
        /// Stores each handler as given, without checks; one object may be passed for several
        /// parameters when it implements several of the interfaces.
        /// </summary>
        public PcmoverUnifiedCallback(
            ITopUnifiedCallback topUnifiedCallback,
            IPcmoverControlCallback pcmoverControlCallback,
            IPcmoverMonitorCallback pcmoverMonitorCallback,
            IDownloadControlCallback downloadControlCallback,
            IDownloadMonitorCallback downloadMonitorCallback)
        {
            _topUnifiedCallback = topUnifiedCallback;
            _pcmoverControlCallback = pcmoverControlCallback;
            _pcmoverMonitorCallback = pcmoverMonitorCallback;
            _downloadControlCallback = downloadControlCallback;
            _downloadMonitorCallback = downloadMonitorCallback;
        }

        /// <summary>
        /// Replaces only the download handlers and leaves the top, PCmover control and monitor
        /// handlers as the constructor set them. Passing null mutes that group: after
        /// SetDownloadCallbacks(null, null), a DownloadCompleted(true) callback reaches no handler.
        /// </summary>
        public void SetDownloadCallbacks(IDownloadControlCallback downloadControlCallback, IDownloadMonitorCallback downloadMonitorCallback)
        {
            _downloadControlCallback = downloadControlCallback;
            _downloadMonitorCallback = downloadMonitorCallback;
        }

        /// <summary>
        /// Forwards the flag set exactly as received; a value such as LoaderService | Pcmover (5)
        /// arrives unchanged, so the handler must test individual flags, for example with
        /// HasLoader.
        /// </summary>
        void ITopUnifiedCallback.AvailableContractsChanged(AvailablePcmoverContracts availableContracts)
        {
            _topUnifiedCallback?.AvailableContractsChanged(availableContracts);
        }

        /// <summary>
        /// The PCmover control group starts here. Each method is an explicit interface
        /// implementation, reachable only through an IPcmoverControlCallback reference, and passes
        /// handles and data objects through untouched.
        /// </summary>
        void IPcmoverControlCallback.OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            _pcmoverControlCallback?.OnDiscoveredMachine(discoveryActivityHandle, machine);
        }

        void IPcmoverControlCallback.OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
            _pcmoverControlCallback?.OnConnectionEvent(connectionActivityHandle, connectionInfo, connectionEvent);
        }

        void IPcmoverControlCallback.OnSetDirection(ConnectableMachine machine)
        {
            _pcmoverControlCallback?.OnSetDirection(machine);
        }

        /// <summary>
        /// The Ui methods from here on carry a replyHandle, which is passed through without being
        /// read or checked; any reply is left to the handler.
        /// </summary>
        void IPcmoverControlCallback.UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail)
        {
            _pcmoverControlCallback?.UiAssignMissingPassword(replyHandle, activityInfo, transferTaskHandle, detail);
        }

        void IPcmoverControlCallback.UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult)
        {
            _pcmoverControlCallback?.UiAuthorizationError(replyHandle, activityInfo, transferTaskHandle, validationResult);
        }

        void IPcmoverControlCallback.UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList)
        {
            _pcmoverControlCallback?.UiCheckDiskSpace(replyHandle, activityInfo, requiredList);
        }

        void IPcmoverControlCallback.UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly)
        {
            _pcmoverControlCallback?.UiConfirmUserMatches(replyHandle, activityInfo, transferTaskHandle, bShowUsersOnly);
        }

        void IPcmoverControlCallback.UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _pcmoverControlCallback?.UiDisplayDriveMap(replyHandle, activityInfo, transferTaskHandle);
        }

        void IPcmoverControlCallback.UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _pcmoverControlCallback?.UiDisplayAppSelection(replyHandle, activityInfo, transferTaskHandle);
        }

        /// <summary>
        /// All eight arguments are passed in the same order, and none is validated, so a null file
        /// name or message reaches the handler as null.
        /// </summary>
        void IPcmoverControlCallback.UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg)
        {
            _pcmoverControlCallback?.UiDisplaySaveLoadException(replyHandle, uxt, cause, errorCode, strFileName, bSaving, bNetwork, msg);
        }

        void IPcmoverControlCallback.UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox)
        {
            _pcmoverControlCallback?.UiDisplaySpanNotification(replyHandle, code, fileName, msg, showCheckbox);
        }

        /// <summary>
        /// nType, nIDHelp and nDefault are forwarded as raw numbers, with no interpretation at this
        /// layer.
        /// </summary>
        void IPcmoverControlCallback.UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pcmoverControlCallback?.UiDisplayUiccMessage(replyHandle, code, msg, nType, nIDHelp, nDefault);
        }

        void IPcmoverControlCallback.UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pcmoverControlCallback?.UiDisplayUiccMessage1Param(replyHandle, code, param, msg, nType, nIDHelp, nDefault);
        }

        void IPcmoverControlCallback.UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pcmoverControlCallback?.UiDisplayUiccMessageAndUrl(replyHandle, code, url, msg, nType, nIDHelp, nDefault);
        }

        void IPcmoverControlCallback.UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg)
        {
            _pcmoverControlCallback?.UiDisplayWrongEditionError(replyHandle, activityInfo, transferTaskHandle, otherEdition, myEdition, msg);
        }

        void IPcmoverControlCallback.UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion)
        {
            _pcmoverControlCallback?.UiEarlierVersion(replyHandle, activityInfo, srcWindowsVersion, destWindowsVersion);
        }

        void IPcmoverControlCallback.UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _pcmoverControlCallback?.UiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault);
        }

        void IPcmoverControlCallback.UiPromptForProxyAuth(int replyHandle, string proxy)
        {
            _pcmoverControlCallback?.UiPromptForProxyAuth(replyHandle, proxy);
        }

        void IPcmoverControlCallback.UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _pcmoverControlCallback?.UiPromptForVanPassword(replyHandle, activityInfo, transferTaskHandle);
        }

        void IPcmoverControlCallback.UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName)
        {
            _pcmoverControlCallback?.UiWrongMachine(replyHandle, activityInfo, loadedMachineNetName);
        }

        /// <summary>
        /// The monitor notifications start here. They go to a handler separate from the control
        /// one, so either handler can be null while the other still receives its calls.
        /// </summary>
        void IPcmoverMonitorCallback.ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            _pcmoverMonitorCallback?.ActivityChanged(activityInfo, change);
        }

        void IPcmoverMonitorCallback.ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            _pcmoverMonitorCallback?.ActivityProgress(activityInfo, progressInfo);
        }

        void IPcmoverMonitorCallback.MachineChanged(MachineData machineData, MonitorChangeType change)
        {
            _pcmoverMonitorCallback?.MachineChanged(machineData, change);
        }

        void IPcmoverMonitorCallback.PcmoverStatusChanged(PcmoverStatusInfo statusInfo)
        {
            _pcmoverMonitorCallback?.PcmoverStatusChanged(statusInfo);
        }

        /// <summary>
        /// Key and value strings are passed as received, including null or empty values.
        /// </summary>
        void IPcmoverMonitorCallback.PublicPropertyChanged(string key, string value)
        {
            _pcmoverMonitorCallback?.PublicPropertyChanged(key, value);
        }

        void IPcmoverMonitorCallback.TaskChanged(PcmTaskData taskData, MonitorChangeType change)
        {
            _pcmoverMonitorCallback?.TaskChanged(taskData, change);
        }

        void IPcmoverMonitorCallback.TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change)
        {
            _pcmoverMonitorCallback?.TransferMethodChanged(transferMethodData, change);
        }

        /// <summary>
        /// The download control callbacks use a handler that SetDownloadCallbacks can replace, so
        /// the object that receives them is the one from the last such call or, if there was none,
        /// from the constructor.
        /// </summary>
        void IDownloadControlCallback.DisplayDownloadError(IEnumerable<string> FailedPackages)
        {
            _downloadControlCallback?.DisplayDownloadError(FailedPackages);
        }

        /// <summary>
        /// The restart flag is passed on unchanged; this class does not act on it.
        /// </summary>
        void IDownloadControlCallback.DownloadCompleted(bool restart)
        {
            _downloadControlCallback?.DownloadCompleted(restart);
        }

        void IDownloadControlCallback.PackageUpdated(DownloadPackage package)
        {
            _downloadControlCallback?.PackageUpdated(package);
        }

        void IDownloadControlCallback.TimeToReboot()
        {
            _downloadControlCallback?.TimeToReboot();
        }

        /// <summary>
        /// Download status goes to the monitor handler, which is kept in its own field and so can
        /// be set independently of the download control handler.
        /// </summary>
        void IDownloadMonitorCallback.DownloadStatusChanged(DownloadStatusInfo statusInfo)
        {
            _downloadMonitorCallback?.DownloadStatusChanged(statusInfo);
        }
    }
}
