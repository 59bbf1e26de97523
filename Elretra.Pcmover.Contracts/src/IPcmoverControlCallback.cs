using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Sent to the controller only. A Ui* prompt waits in the engine until the controller answers
    /// it with SendCallbackReply(replyHandle, ...).
    /// </summary>
    public interface IPcmoverControlCallback : IPcmoverMonitorCallback
    {
        /// <summary>
        /// Every member is one-way: the engine does not wait for the handler, and an exception
        /// thrown in the handler is not returned to the engine.
        /// </summary>
        [OperationContract(IsOneWay = true)] void OnDiscoveredMachine(int discoveryActivityHandle, ConnectableMachine machine);
        [OperationContract(IsOneWay = true)] void OnSetDirection(ConnectableMachine machine);
        [OperationContract(IsOneWay = true)] void OnConnectionEvent(int connectionActivityHandle, ConnectionInfo connectionInfo, ConnectionEvent connectionEvent);
        /// <summary>
        /// replyHandle identifies the waiting prompt and must go back unchanged in
        /// SendCallbackReply; the engine keeps waiting until that reply arrives.
        /// </summary>
        [OperationContract(IsOneWay = true)] void UiAssignMissingPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, UserDetail detail);
        [OperationContract(IsOneWay = true)] void UiAuthorizationError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, ValidationResult validationResult);
        [OperationContract(IsOneWay = true)] void UiCheckDiskSpace(int replyHandle, ActivityInfo activityInfo, List<DriveSpaceRequired> requiredList);
        [OperationContract(IsOneWay = true)] void UiConfirmUserMatches(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, bool bShowUsersOnly);
        [OperationContract(IsOneWay = true)] void UiDisplayDriveMap(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle);
        [OperationContract(IsOneWay = true)] void UiDisplayAppSelection(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle);
        [OperationContract(IsOneWay = true)] void UiDisplaySaveLoadException(int replyHandle, UiExceptionType uxt, int cause, int errorCode, string strFileName, bool bSaving, bool bNetwork, string msg);
        [OperationContract(IsOneWay = true)] void UiDisplaySpanNotification(int replyHandle, UiCallbackCode code, string fileName, string msg, bool showCheckbox);
        [OperationContract(IsOneWay = true)] void UiDisplayUiccMessage(int replyHandle, UiCallbackCode code, string msg, uint nType, uint nIDHelp, int nDefault);
        [OperationContract(IsOneWay = true)] void UiDisplayUiccMessage1Param(int replyHandle, UiCallbackCode code, string param, string msg, uint nType, uint nIDHelp, int nDefault);
        [OperationContract(IsOneWay = true)] void UiDisplayUiccMessageAndUrl(int replyHandle, UiCallbackCode code, string url, string msg, uint nType, uint nIDHelp, int nDefault);
        [OperationContract(IsOneWay = true)] void UiDisplayWrongEditionError(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle, PcmoverEdition otherEdition, PcmoverEdition myEdition, string msg);
        [OperationContract(IsOneWay = true)] void UiEarlierVersion(int replyHandle, ActivityInfo activityInfo, WindowsVersionData srcWindowsVersion, WindowsVersionData destWindowsVersion);
        [OperationContract(IsOneWay = true)] void UiMessageBox(int replyHandle, string msg, uint nType, uint nIDHelp, int nDefault);
        [OperationContract(IsOneWay = true)] void UiPromptForProxyAuth(int replyHandle, string proxy);
        [OperationContract(IsOneWay = true)] void UiPromptForVanPassword(int replyHandle, ActivityInfo activityInfo, int transferTaskHandle);
        [OperationContract(IsOneWay = true)] void UiWrongMachine(int replyHandle, ActivityInfo activityInfo, string loadedMachineNetName);
    }
}
