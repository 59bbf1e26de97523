using System;
using System.Collections.Generic;
using System.ServiceModel;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Drives the engine. Only the session that became controller may call the operations that
    /// change it; the engine refuses the others.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace, CallbackContract = typeof(IPcmoverControlCallback))]
    public interface IPcmoverControl : IPcmoverMonitor
    {
        /// <summary>
        /// CallbackContract makes this contract duplex: a client needs a duplex-capable binding and
        /// must supply an IPcmoverControlCallback object when it connects. Each operation without
        /// IsOneWay blocks the caller until the engine replies or the binding's send timeout
        /// elapses.
        /// </summary>
        [OperationContract] bool BecomeController(CallbackState controlCallbackState);
        [OperationContract] void ConfigureControlCallbacks(CallbackState controlCallbackState);
        [OperationContract] void StopBeingController();
        [OperationContract] bool ApplyDataUpdate();
        [OperationContract] AppUpdateData CheckForUpdate();
        [OperationContract] RebootPendingReasons CheckRebootPending();
        [OperationContract] void ClearAllProperties();
        [OperationContract] bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount);
        /// <summary>
        /// A failed creation is reported in the returned ActivityInfo: check State for
        /// CreationFailed and read FailureReason as a CreationFailedReason.
        /// </summary>
        [OperationContract] ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount);
        [OperationContract] ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle);
        [OperationContract] ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId);
        [OperationContract] ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters);
        [OperationContract] FillTaskData CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots);
        [OperationContract] ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports);
        [OperationContract] ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle);
        [OperationContract] ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId);
        [OperationContract] ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle);
        [OperationContract] ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle);
        [OperationContract] ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle);
        [OperationContract] ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters);
        [OperationContract] int CreateTransferMethod(TransferMethodType tm);
        [OperationContract] ActivityInfo CreateUndoActivity();
        [OperationContract] bool DeleteActivity(int activityHandle);
        [OperationContract] bool DeleteMachine(int machineHandle);
        [OperationContract] bool DeleteTask(int taskHandle);
        [OperationContract] bool DeleteTransferMethod(int transferMethodHandle);
        [OperationContract] IDictionary<string, string> GetAllControllerProperties();
        [OperationContract] IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle);
        [OperationContract] string GetControllerProperty(string key);
        [OperationContract] IEnumerable<TransferMethodType> GetDiscoveryTransferMethods();
        [OperationContract] EngineLogData GetEngineLogData();
        [OperationContract] AuthorizationRequestData GetAuthorizationData();
        [OperationContract] bool SetAuthorizationData(AuthorizationRequestData authRequest);
        [OperationContract] SslInfo GetLocalSslInfo();
        [OperationContract] IEnumerable<NetworkInfo> GetNetworkInfos();
        [OperationContract] string GetPolicy(RequestedPage page);
        [OperationContract] SecurityProductsData GetSecurityProducts();
        [OperationContract] SerialNumberInfo GetSerialNumberInfo(string serialNumber);
        /// <summary>
        /// WCF needs a distinct operation name for each contract member, so this overload must keep
        /// its own Name or the contract fails to load.
        /// </summary>
        [OperationContract(Name = "GetSerialNumberInfoForEdition")] SerialNumberInfo GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId);
        [OperationContract] SslInfo GetSslInfo(int networkTransferMethodHandle);
        [OperationContract] DateTime GetUndoTime();
        [OperationContract] uint GetValidNetworkAdapterCount();
        [OperationContract] string GetWindowsOld();
        [OperationContract] PcmoverState InitPcmoverApp(InitPcmoverData data);
        [OperationContract] bool LaunchStartupAutoRun();
        [OperationContract] IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page);
        [OperationContract] MachineDriveInfo MachineGetDriveInfo(int machineHandle);
        [OperationContract] IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle);
        [OperationContract] IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page);
        [OperationContract] IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters);
        [OperationContract] bool MarkUserDeferredComplete(string userName, string userSid);
        [OperationContract] bool Reboot(uint delay);
        [OperationContract] bool RefreshNetworkAdapters();
        [OperationContract] TestResultData RunTest(TestParameterData p);
        // One-way, as the controller answers from inside the prompt's callback.
        [OperationContract(IsOneWay = true)] void SendCallbackReply(int replyHandle, int reply);
        [OperationContract] void SetControllerProperty(string key, string value);
        [OperationContract] void SetEngineLogData(EngineLogData data);
        [OperationContract] bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info);
        [OperationContract] bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData);
        [OperationContract] bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info);
        [OperationContract] bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage);
        [OperationContract] PolicyData GetPolicyData();
        [OperationContract] void SetProductCulture(string language, string country);
        [OperationContract] bool SetProxyAuth(string proxy, string username, string Password);
        [OperationContract] void SetPublicProperty(string key, string value);
        [OperationContract] bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info);
        [OperationContract] PcmoverState ShutdownPcmoverApp(bool terminateService);
        /// <summary>
        /// The returned ActivityInfo is a copy taken at reply time; IsDone tells whether the
        /// activity had reached an end state.
        /// </summary>
        [OperationContract] ActivityInfo StartActivity(int activityHandle);
        [OperationContract] ActivityInfo StopActivity(int activityHandle);
        [OperationContract] bool SuspendSleep(bool suspend);
        [OperationContract] CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data);
        /// <summary>
        /// userSelected is a nullable bool, so null reaches the engine as a third value, distinct
        /// from false.
        /// </summary>
        [OperationContract] CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly);
        [OperationContract] CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair);
        [OperationContract] CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter);
        [OperationContract] CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items);
        [OperationContract] CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting);
        [OperationContract] CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping);
        [OperationContract] ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId);
        [OperationContract] IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page);
        [OperationContract] AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle);
        [OperationContract] IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page);
        [OperationContract] DriveData TaskGetDriveData(int taskHandle);
        [OperationContract] IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type);
        /// <summary>
        /// Can return null, which is an answer distinct from any MigrationItemsOption value.
        /// </summary>
        [OperationContract] MigrationItemsOption? TaskGetMigrationItems(int fillTaskHandle);
        [OperationContract] MiscSettingsData TaskGetMiscSettings(int fillTaskHandle, string uiCultureName);
        [OperationContract] IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle);
        [OperationContract] TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace);
        [OperationContract] TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page);
        [OperationContract] TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page);
        [OperationContract] UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly);
        [OperationContract] FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot);
        [OperationContract] bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest);
        [OperationContract] CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly);
        [OperationContract] TaskAlertData PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType);
        [OperationContract] CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password);
        [OperationContract] bool TaskSetVanPassword(int taskHandle, string password);
        [OperationContract] CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2);
        [OperationContract] bool TaskUploadApplicationReport(int taskHandle);
        [OperationContract] string GetDefaultCertificateName();
        [OperationContract] bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure);
        [OperationContract] bool SetDirection(ConnectableMachine remoteMachine);
        [OperationContract] ActivityInfo CreateConnectionActivity(ConnectionActivityParameters connectionParams);
        [OperationContract] ActivityInfo CreateReceiverActivity(int transferMethodHandle);
        [OperationContract] IEnumerable<ConnectionCandidate> GetConnectionCandidates(int connectionActivityHandle);
        [OperationContract] bool AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo);
        [OperationContract] bool SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole);
        [OperationContract] bool PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo);
        [OperationContract] SslInfo GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo);
        [OperationContract] bool TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType, TaskAlertData interactiveAlert, string statusMessage);
    }
}
