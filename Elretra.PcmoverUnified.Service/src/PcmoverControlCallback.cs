/*
 * Receives IPcmoverControlCallback calls and hands each one on, with its arguments unchanged, to
 * an IPcmoverUnifiedCallback through the ControlCallbackStateData taken from UnifiedState. Monitor
 * events are handled by the PcmoverMonitorCallback base class, which relays them through the
 * monitor callback manager. This class adds the control events, such as machine discovery,
 * connection events and the Ui* prompts. Each method builds a lambda that captures its parameters
 * and calls the same-named method on the target callback; which callback receives it, and whether
 * any does, is decided by CallControlCallback. The base constructor runs first with the same
 * argument, so both managers come from one UnifiedState instance.
 */
using System.ServiceModel;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Infrastructure;

namespace Elretra.PcmoverUnified.Service
{
    /// <summary>
    /// Reentrant concurrency lets WCF dispatch another callback into this object while one of its
    /// calls is making an outgoing call, and UseSynchronizationContext = false keeps callbacks from
    /// being marshalled onto a captured synchronization context such as a UI thread; exception
    /// details are included in faults returned to the caller.
    /// </summary>
    [CallbackBehavior(IncludeExceptionDetailInFaults = true,
        UseSynchronizationContext = false,
        ValidateMustUnderstand = true,
        ConcurrencyMode = ConcurrencyMode.Reentrant)]
    internal class PcmoverControlCallback : PcmoverMonitorCallback, IPcmoverControlCallback
    {
        /// <summary>
        /// Read once from UnifiedState.PcmoverCcs in the constructor, so assigning a new object to
        /// that property later would not reach an existing instance.
        /// </summary>
        private readonly ControlCallbackStateData<IPcmoverUnifiedCallback> _ccsd;
        public PcmoverControlCallback(UnifiedState unifiedState) : base(unifiedState)
        {
            _ccsd = unifiedState.PcmoverCcs;
        }
        /// <summary>
        /// Explicit interface members like this one can only be called through an
        /// IPcmoverControlCallback reference, which is how WCF invokes them; they are not part of
        /// the class's public surface.
        /// </summary>
        void IPcmoverControlCallback.OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine)
        {
            _ccsd.CallControlCallback(cb => cb.OnDiscoveredMachine(discoveryActivityHandle, machine));
        }

        void IPcmoverControlCallback.OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent)
        {
            _ccsd.CallControlCallback(cb => cb.OnConnectionEvent(connectionActivityHandle, connectionInfo, connectionEvent));
        }

        void IPcmoverControlCallback.OnSetDirection(ConnectableMachine machine)
        {
            _ccsd.CallControlCallback(cb => cb.OnSetDirection(machine));
        }

        /// <summary>
        /// Ui* callbacks carry a replyHandle that is passed along untouched; this method is void,
        /// so no answer to the prompt comes back through it.
        /// </summary>
        void IPcmoverControlCallback.UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail)
        {
            _ccsd.CallControlCallback(cb => cb.UiAssignMissingPassword(replyHandle, activityInfo, transferTaskHandle, detail));
        }

        void IPcmoverControlCallback.UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult)
        {
            _ccsd.CallControlCallback(cb => cb.UiAuthorizationError(replyHandle, activityInfo, transferTaskHandle, validationResult));
        }

	    /// <summary>
	    /// requiredList is handed on as the same reference this method received.
	    /// </summary>
	    void IPcmoverControlCallback.UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, System.Collections.Generic.List<DriveSpaceRequired> requiredList)
	    {
		    _ccsd.CallControlCallback(cb => cb.UiCheckDiskSpace(replyHandle, activityInfo, requiredList));
	    }

        void IPcmoverControlCallback.UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly)
        {
            _ccsd.CallControlCallback(cb => cb.UiConfirmUserMatches(replyHandle, activityInfo, transferTaskHandle, bShowUsersOnly));
        }

        void IPcmoverControlCallback.UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayDriveMap(replyHandle, activityInfo, transferTaskHandle));
        }

        void IPcmoverControlCallback.UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayAppSelection(replyHandle, activityInfo, transferTaskHandle));
        }

        void IPcmoverControlCallback.UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplaySaveLoadException(replyHandle, uxt, cause, errorCode, strFileName, bSaving, bNetwork, msg));
        }

        void IPcmoverControlCallback.UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplaySpanNotification(replyHandle, code, fileName, msg, showCheckbox));
        }


        /// <summary>
        /// The three UiDisplayUiccMessage variants differ only in the extra param or url string
        /// they carry; nType, nIDHelp and nDefault are forwarded as received, with no
        /// interpretation here.
        /// </summary>
        void IPcmoverControlCallback.UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayUiccMessage(replyHandle, code, msg, nType, nIDHelp, nDefault));
        }

        void IPcmoverControlCallback.UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayUiccMessage1Param(replyHandle, code, param, msg, nType, nIDHelp, nDefault));
        }

        void IPcmoverControlCallback.UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayUiccMessageAndUrl(replyHandle, code, url, msg, nType, nIDHelp, nDefault));
        }
        void IPcmoverControlCallback.UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg)
        {
            _ccsd.CallControlCallback(cb => cb.UiDisplayWrongEditionError(replyHandle, activityInfo, transferTaskHandle, otherEdition, myEdition, msg));
        }

        void IPcmoverControlCallback.UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion)
        {
            _ccsd.CallControlCallback(cb => cb.UiEarlierVersion(replyHandle, activityInfo, srcWindowsVersion, destWindowsVersion));
        }

        /// <summary>
        /// Unlike most Ui* callbacks here, this one carries no ActivityInfo.
        /// </summary>
        void IPcmoverControlCallback.UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault)
        {
            _ccsd.CallControlCallback(cb => cb.UiMessageBox(replyHandle, msg, nType, nIDHelp, nDefault));
        }

        void IPcmoverControlCallback.UiPromptForProxyAuth(int replyHandle, string proxy)
        {
            _ccsd.CallControlCallback(cb => cb.UiPromptForProxyAuth(replyHandle, proxy));
        }

        void IPcmoverControlCallback.UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle)
        {
            _ccsd.CallControlCallback(cb => cb.UiPromptForVanPassword(replyHandle, activityInfo, transferTaskHandle));
        }

        void IPcmoverControlCallback.UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName)
        {
            _ccsd.CallControlCallback(cb => cb.UiWrongMachine(replyHandle, activityInfo, loadedMachineNetName));
        }
    }
}
