using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Proxies
{
    /// <summary>
    /// Duplex client of the control contract; the callback object of the instance context gets
    /// the controller's prompts and the monitor notifications.
    /// </summary>
    public class PcmoverControlClient : PcmoverControlClient<IPcmoverControl>
    {
        /// <summary>
        /// Closes the generic client over IPcmoverControl itself. Use
        /// PcmoverControlClient&lt;TChannel&gt; for a contract derived from it.
        /// </summary>
        public PcmoverControlClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }
    }

    /// <summary>
    /// A control client of either kind, with the channel's state.
    /// </summary>
    public interface IPcmoverControlClient : IPcmoverControl, ICommunicationObject
    {
    }

    /// <summary>
    /// Duplex client of the control contract or of one derived from it.
    /// </summary>
    public class PcmoverControlClient<TChannel> : PcmoverMonitorClient<TChannel>, IPcmoverControlClient
        where TChannel : class, IPcmoverControl
    {
        /// <summary>
        /// The base constraint needs TChannel to be an IPcmoverMonitor, so IPcmoverControl must
        /// extend IPcmoverMonitor for this to compile. The callback object must implement the
        /// callback contract that TChannel declares.
        /// </summary>
        public PcmoverControlClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each member only forwards to Channel. Once the channel has faulted, every call throws
        /// and a new client must be built; this client cannot be reused.
        /// </summary>
        public bool BecomeController(CallbackState controlCallbackState) => Channel.BecomeController(controlCallbackState);
        /// <summary>
        /// Sets the controller callbacks; the monitor callbacks are set separately through
        /// ConfigureMonitorCallbacks in the base class.
        /// </summary>
        public void ConfigureControlCallbacks(CallbackState controlCallbackState) => Channel.ConfigureControlCallbacks(controlCallbackState);
        /// <summary>
        /// Counterpart of BecomeController above.
        /// </summary>
        public void StopBeingController() => Channel.StopBeingController();
        public bool ApplyDataUpdate() => Channel.ApplyDataUpdate();
        public AppUpdateData CheckForUpdate() => Channel.CheckForUpdate();
        public RebootPendingReasons CheckRebootPending() => Channel.CheckRebootPending();
        public void ClearAllProperties() => Channel.ClearAllProperties();
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount) => Channel.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount) => Channel.CreateAppInventoryActivity(machineHandle, amount);
        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle) => Channel.CreateBuildChangeListsActivity(fillTaskHandle);
        /// <summary>
        /// timeout and discoveryId go to the engine as given; this client applies no unit or range
        /// checks.
        /// </summary>
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId) => Channel.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters) => Channel.CreateExpandSnapshotActivity(esaParameters);
        /// <summary>
        /// Returns a handle or a failure reason instead of throwing. When Result reports a failure,
        /// TaskHandle is 0.
        /// </summary>
        public FillTaskData CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots) => Channel.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports) => Channel.CreateGenerateReportsActivity(taskHandle, reports);
        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle) => Channel.CreateGetSnapshotActivity(transferMethodHandle);
        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId) => Channel.CreateListenActivity(transferMethodHandles, discoveryId);
        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle) => Channel.CreateLoadMovingJournalActivity(transferMethodHandle);
        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle) => Channel.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle) => Channel.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters) => Channel.CreateTransferActivity(transferActivityParameters);
        /// <summary>
        /// Returns the new transfer method's handle as a plain int, to be passed to the
        /// Set…TransferMethodInfo calls and to DeleteTransferMethod.
        /// </summary>
        public int CreateTransferMethod(TransferMethodType tm) => Channel.CreateTransferMethod(tm);
        public ActivityInfo CreateUndoActivity() => Channel.CreateUndoActivity();
        public bool DeleteActivity(int activityHandle) => Channel.DeleteActivity(activityHandle);
        public bool DeleteMachine(int machineHandle) => Channel.DeleteMachine(machineHandle);
        public bool DeleteTask(int taskHandle) => Channel.DeleteTask(taskHandle);
        public bool DeleteTransferMethod(int transferMethodHandle) => Channel.DeleteTransferMethod(transferMethodHandle);
        public IDictionary<string, string> GetAllControllerProperties() => Channel.GetAllControllerProperties();
        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle) => Channel.GetConnectableMachines(discoveryActivityHandle);
        public string GetControllerProperty(string key) => Channel.GetControllerProperty(key);
        public IEnumerable<TransferMethodType> GetDiscoveryTransferMethods() => Channel.GetDiscoveryTransferMethods();
        public EngineLogData GetEngineLogData() => Channel.GetEngineLogData();
        public AuthorizationRequestData GetAuthorizationData() => Channel.GetAuthorizationData();
        public bool SetAuthorizationData(AuthorizationRequestData authRequest) => Channel.SetAuthorizationData(authRequest);
        public SslInfo GetLocalSslInfo() => Channel.GetLocalSslInfo();
        public IEnumerable<NetworkInfo> GetNetworkInfos() => Channel.GetNetworkInfos();
        public string GetPolicy(RequestedPage page) => Channel.GetPolicy(page);
        public SecurityProductsData GetSecurityProducts() => Channel.GetSecurityProducts();
        /// <summary>
        /// Overloaded by the three-argument GetSerialNumberInfo below; both forward to the channel
        /// under the same name.
        /// </summary>
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber) => Channel.GetSerialNumberInfo(serialNumber);
        public SslInfo GetSslInfo(int networkTransferMethodHandle) => Channel.GetSslInfo(networkTransferMethodHandle);
        public DateTime GetUndoTime() => Channel.GetUndoTime();
        public uint GetValidNetworkAdapterCount() => Channel.GetValidNetworkAdapterCount();
        public string GetWindowsOld() => Channel.GetWindowsOld();
        /// <summary>
        /// The returned state can be tested with CanInitialize, IsActive and the other PcmoverState
        /// extensions.
        /// </summary>
        public PcmoverState InitPcmoverApp(InitPcmoverData data) => Channel.InitPcmoverApp(data);
        public bool LaunchStartupAutoRun() => Channel.LaunchStartupAutoRun();
        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page) => Channel.MachineGetCategories(machineHandle, categoryParameters, page);
        public MachineDriveInfo MachineGetDriveInfo(int machineHandle) => Channel.MachineGetDriveInfo(machineHandle);
        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle) => Channel.MachineGetDriveSpace(machineHandle);
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page) => Channel.MachineGetApplications(machineHandle, parameters, page);
        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters) => Channel.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
        public bool MarkUserDeferredComplete(string userName, string userSid) => Channel.MarkUserDeferredComplete(userName, userSid);
        public bool Reboot(uint delay) => Channel.Reboot(delay);
        public bool RefreshNetworkAdapters() => Channel.RefreshNetworkAdapters();
        public TestResultData RunTest(TestParameterData p) => Channel.RunTest(p);
        /// <summary>
        /// replyHandle and reply are plain ints passed to the engine unchanged.
        /// </summary>
        public void SendCallbackReply(int replyHandle, int reply) => Channel.SendCallbackReply(replyHandle, reply);
        public void SetControllerProperty(string key, string value) => Channel.SetControllerProperty(key, value);
        public void SetEngineLogData(EngineLogData data) => Channel.SetEngineLogData(data);
        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info) => Channel.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData) => Channel.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info) => Channel.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
        /// <summary>
        /// fullSize, firstPage and lastPage go to the engine as given; this client keeps no state
        /// between calls.
        /// </summary>
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage) => Channel.SetPolicy(p, fullSize, firstPage, lastPage);
        public PolicyData GetPolicyData() => Channel.GetPolicyData();
        public void SetProductCulture(string language, string country) => Channel.SetProductCulture(language, country);
        public bool SetProxyAuth(string proxy, string username, string Password) => Channel.SetProxyAuth(proxy, username, Password);
        public void SetPublicProperty(string key, string value) => Channel.SetPublicProperty(key, value);
        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info) => Channel.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
        /// <summary>
        /// Returns the engine's state after the request. CanShutdown reports which states the
        /// contract's helpers allow to shut down.
        /// </summary>
        public PcmoverState ShutdownPcmoverApp(bool terminateService) => Channel.ShutdownPcmoverApp(terminateService);
        public ActivityInfo StartActivity(int activityHandle) => Channel.StartActivity(activityHandle);
        public ActivityInfo StopActivity(int activityHandle) => Channel.StopActivity(activityHandle);
        public bool SuspendSleep(bool suspend) => Channel.SuspendSleep(suspend);
        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data) => Channel.TaskChangeApplicationData(taskHandle, data);
        /// <summary>
        /// userSelected is a three-state value: true, false or null are all sent.
        /// </summary>
        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly) => Channel.TaskChangeContainerData(taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair) => Channel.TaskChangeDriveMapping(taskHandle, drivePair);
        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter) => Channel.TaskChangeItemFilter(taskHandle, type, index, filter);
        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items) => Channel.TaskChangeMigrationItems(fillTaskHandle, items);
        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting) => Channel.TaskChangeMiscSetting(fillTaskHandle, setting);
        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping) => Channel.TaskChangeUserMapping(taskHandle, userMapping);
        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId) => Channel.TaskGetApplicationData(taskHandle, applicationId);
        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page) => Channel.TaskGetApplications(taskHandle, parameters, page);
        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle) => Channel.TaskGetAuthorizationInfo(taskHandle);
        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page) => Channel.TaskGetCategories(taskHandle, categoryParameters, page);
        public DriveData TaskGetDriveData(int taskHandle) => Channel.TaskGetDriveData(taskHandle);
        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type) => Channel.TaskGetItemFilters(taskHandle, type);
        /// <summary>
        /// Nullable result, like GetMachineAppInventoryAmount in the query contract.
        /// </summary>
        public MigrationItemsOption? TaskGetMigrationItems(int fillTaskHandle) => Channel.TaskGetMigrationItems(fillTaskHandle);
        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle, string uiCultureName) => Channel.TaskGetMiscSettings(fillTaskHandle, uiCultureName);
        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle) => Channel.TaskGetRedistPackages(unloadTaskHandle);
        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace) => Channel.TaskGetStats(taskHandle, includeDriveSpace);
        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page) => Channel.TaskGetTransferContainerData(taskHandle, type, category, path, countDetail, page);
        /// <summary>
        /// All eight arguments are sent as given. page selects one part of the result, as it does
        /// in the other paged calls.
        /// </summary>
        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page) => Channel.TaskGetTransferrableContainerData(taskHandle, type, path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly) => Channel.TaskGetUserMappings(taskHandle, regularUsersOnly);
        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot) => Channel.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest) => Channel.TaskPrepareAuthorization(taskHandle, authRequest);
        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly) => Channel.TaskRemoveRedirection(taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
        public TaskAlertData PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType) => Channel.PolicyGetInteractiveAlert(alertType);
        /// <summary>
        /// The password travels as a plain string argument. How it is protected in transit depends
        /// only on the binding passed to the constructor.
        /// </summary>
        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password) => Channel.TaskSetUserPassword(taskHandle, user, password);
        public bool TaskSetVanPassword(int taskHandle, string password) => Channel.TaskSetVanPassword(taskHandle, password);
        /// <summary>
        /// index1 and index2 use the same index space as the index in TaskChangeItemFilter.
        /// </summary>
        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2) => Channel.TaskSwapItemFilters(taskHandle, type, index1, index2);
        public bool TaskUploadApplicationReport(int taskHandle) => Channel.TaskUploadApplicationReport(taskHandle);
        public string GetDefaultCertificateName() => Channel.GetDefaultCertificateName();
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure) => Channel.AddRemoteMachine(machine, discoveryId, bSecure);
        public bool SetDirection(ConnectableMachine remoteMachine) => Channel.SetDirection(remoteMachine);
        /// <summary>
        /// Three-argument overload of GetSerialNumberInfo; see the one-argument version above.
        /// </summary>
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId) => Channel.GetSerialNumberInfo(serialNumber, validationType, subEditionId);
        public ActivityInfo CreateConnectionActivity(ConnectionActivityParameters connectionParams) => Channel.CreateConnectionActivity(connectionParams);
        public ActivityInfo CreateReceiverActivity(int transferMethodHandle) => Channel.CreateReceiverActivity(transferMethodHandle);
        public IEnumerable<ConnectionCandidate> GetConnectionCandidates(int connectionActivityHandle) => Channel.GetConnectionCandidates(connectionActivityHandle);
        public bool AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo) => Channel.AddMachine(connectionActivityHandle, connectionInfo);
        public bool SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole) => Channel.SetRoles(connectionActivityHandle, connectionInfo, localRole, remoteRole);
        public bool PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo) => Channel.PrepareConnectionForTransfer(connectionActivityHandle, connectionInfo);
        public SslInfo GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo) => Channel.GetConnectionSslInfo(connectionActivityHandle, connectionInfo);
        public bool TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType, TaskAlertData interactiveAlert, string statusMessage) => Channel.TaskPostAlerts(taskHandle, alertType, interactiveAlert, statusMessage);
    }
}
