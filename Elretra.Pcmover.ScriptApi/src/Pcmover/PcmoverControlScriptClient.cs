using System;
using System.Collections.Generic;
using System.Globalization;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.ScriptApi.Pcmover
{
    /// <summary>
    /// The engine's contracts over a script channel: each call runs on the engine object of the
    /// target's Pcmover.cscs, and the engine's notifications come back as that object's event
    /// lines. Activity changes also reach the client engine's activity clients.
    /// </summary>
    public class PcmoverControlScriptClient : ScriptClientBase, IPcmoverControl
    {
        /// <summary>
        /// Must match the name of the engine object in the target's Pcmover.cscs, because every
        /// call below is addressed to it.
        /// </summary>
        private const string ScriptObject = "iPcmover";
        /// <summary>
        /// May be null. Activity changes and progress then reach only the monitor callback.
        /// </summary>
        private readonly IPcmoverClientEngine _engine;
        private readonly IPcmoverMonitorCallback _monitorCallback;
        private readonly IPcmoverControlCallback _controlCallback;

        /// <summary>
        /// Builds its own channel from the URI and passes ownsChannel true. The overload below
        /// takes a channel from the caller and passes false.
        /// </summary>
        public PcmoverControlScriptClient(Uri uri, IPcmoverClientEngine engine, IPcmoverMonitorCallback monitorCallback,
            IPcmoverControlCallback controlCallback, LlTraceSource ts)
            : this(ScriptChannelBase.Create(uri, ts), uri, engine, monitorCallback, controlCallback, ts, true)
        {
        }

        public PcmoverControlScriptClient(ScriptChannelBase channelBase, Uri uri, IPcmoverClientEngine engine,
            IPcmoverMonitorCallback monitorCallback, IPcmoverControlCallback controlCallback, LlTraceSource ts)
            : this(channelBase, uri, engine, monitorCallback, controlCallback, ts, false)
        {
        }

        /// <summary>
        /// Every public constructor ends here. The engine and both callbacks are stored as given,
        /// and any of them may be null.
        /// </summary>
        private PcmoverControlScriptClient(ScriptChannelBase channelBase, Uri uri, IPcmoverClientEngine engine,
            IPcmoverMonitorCallback monitorCallback, IPcmoverControlCallback controlCallback, LlTraceSource ts, bool ownsChannel)
            : base(channelBase, uri, ts, ownsChannel)
        {
            _engine = engine;
            _monitorCallback = monitorCallback;
            _controlCallback = controlCallback;
        }

        /// <summary>
        /// Connects the target's script to the engine there, then follows its events.
        /// </summary>
        protected override void FinishOpen() => ConnectTargetScript("Pcmover", "PCmover");

        /// <summary>
        /// Shorthand for the base's enum conversion of a script result. It is used for every enum
        /// field of an event line.
        /// </summary>
        private static T Parse<T>(string text) where T : struct => ScriptResultToEnum<T>(text);

        /// <summary>
        /// Trim removes padding a field may carry after its comma. Invariant culture keeps parsing
        /// independent of the client's locale. Non-numeric text throws FormatException, and a value
        /// beyond int range throws OverflowException.
        /// </summary>
        private static int Number(string text) => int.Parse(text.Trim(), CultureInfo.InvariantCulture);

        /// <summary>
        /// The event lines that the target's engine object writes for its callbacks.
        /// </summary>
        protected override void ProcessEvent(string eventName, string eventData)
        {
            // Default split on every comma. Cases whose last field is free text split again with a
            // limit, so that field keeps its commas. An empty payload gives one empty field.
            var f = eventData.Split(',');
            switch (eventName)
            {
                // Payload: state,hasController,numCallbacksPending. A missing field throws
                // IndexOutOfRangeException, but only when a monitor callback is set, since
                // otherwise the arguments are not evaluated.
                case nameof(IPcmoverMonitorCallback.PcmoverStatusChanged):
                    _monitorCallback?.PcmoverStatusChanged(new PcmoverStatusInfo
                    {
                        State = Parse<PcmoverState>(f[0]), HasController = bool.Parse(f[1]), NumCallbacksPending = Number(f[2])
                    });
                    break;
                case nameof(IPcmoverMonitorCallback.ActivityChanged):
                    // Payload: change,handle,state,phase,type,failureReason,message. With a limit
                    // of 7, everything after the sixth comma stays in the message: "…,0,copied a,
                    // b" gives "copied a, b". The message is trimmed, but the progress text fields
                    // below are not.
                    f = eventData.Split(new[] { ',' }, 7);
                    // Unlike the other cases, the activity is parsed even without a monitor
                    // callback, because the engine's activity clients may also need it. A
                    // malformed line therefore throws before either receiver runs.
                    var changed = new ActivityInfo
                    {
                        Handle = Number(f[1]), State = Parse<ActivityState>(f[2]), Phase = Number(f[3]), Type = Parse<ActivityType>(f[4]),
                        FailureReason = Number(f[5]), Message = f[6].Trim()
                    };
                    // The change type is field 0 but is parsed after the activity fields.
                    var change = Parse<MonitorChangeType>(f[0]);
                    _monitorCallback?.ActivityChanged(changed, change);
                    // The monitor callback sees every change type and runs first. The engine's
                    // activity clients are told only of Changed.
                    if (change == MonitorChangeType.Changed)
                        _engine?.ActivityClients.OnActivityInfoChanged(changed);
                    break;
                case nameof(IPcmoverMonitorCallback.ActivityProgress):
                    // Payload:
                    // handle,type,timestamp,taskCode,actionCode,itemCode,percentage,bytes,action,item.
                    // With a limit of 10, the item, which is the last field, keeps its commas.
                    // Every earlier field, the action included, must contain none.
                    f = eventData.Split(new[] { ',' }, 10);
                    // Only Handle and Type are carried. The other ActivityInfo fields stay at
                    // their defaults.
                    var activity = new ActivityInfo { Handle = Number(f[0]), Type = Parse<ActivityType>(f[1]) };
                    // The timestamp is parsed with invariant culture, like the numbers.
                    // BytesProcessed is a long because byte counts can pass int's limit of
                    // 2,147,483,647, about 2 GiB.
                    var progress = new ProgressInfo
                    {
                        TimeStampUtc = DateTime.Parse(f[2], CultureInfo.InvariantCulture), TaskCode = Number(f[3]), ActionCode = Number(f[4]),
                        ItemCode = Number(f[5]), Percentage = Number(f[6]), BytesProcessed = long.Parse(f[7], CultureInfo.InvariantCulture),
                        Action = f[8], Item = f[9]
                    };
                    _monitorCallback?.ActivityProgress(activity, progress);
                    // Progress goes to both receivers for every activity, with no filter on change
                    // type.
                    _engine?.ActivityClients.OnProgress(activity, progress);
                    break;
                case nameof(IPcmoverMonitorCallback.MachineChanged):
                    // Payload: change,handle. Only the handle is filled in, and the other fields
                    // of the data object are defaults. The same holds for tasks and transfer
                    // methods below.
                    _monitorCallback?.MachineChanged(new MachineData { Handle = Number(f[1]) }, Parse<MonitorChangeType>(f[0]));
                    break;
                case nameof(IPcmoverMonitorCallback.TaskChanged):
                    _monitorCallback?.TaskChanged(new PcmTaskData { Handle = Number(f[1]) }, Parse<MonitorChangeType>(f[0]));
                    break;
                case nameof(IPcmoverMonitorCallback.TransferMethodChanged):
                    _monitorCallback?.TransferMethodChanged(new TransferMethodData { Handle = Number(f[1]) }, Parse<MonitorChangeType>(f[0]));
                    break;
                case nameof(IPcmoverMonitorCallback.PublicPropertyChanged):
                    // Splits at the first comma only, so the key cannot contain a comma but the
                    // value can. Without a comma, IndexOf returns -1 and Substring(0, -1) throws
                    // ArgumentOutOfRangeException.
                    var comma = eventData.IndexOf(',');
                    _monitorCallback?.PublicPropertyChanged(eventData.Substring(0, comma), eventData.Substring(comma + 1));
                    break;
                case nameof(IPcmoverControlCallback.OnDiscoveredMachine):
                    // Payload: number,netName,isOld. The net name must contain no comma.
                    _controlCallback?.OnDiscoveredMachine(Number(f[0]), new ConnectableMachine { NetName = f[1], IsOld = bool.Parse(f[2]) });
                    break;
                case nameof(IPcmoverControlCallback.OnSetDirection):
                    // Payload: netName,isOld.
                    _controlCallback?.OnSetDirection(new ConnectableMachine { NetName = f[0], IsOld = bool.Parse(f[1]) });
                    break;
                case nameof(IPcmoverControlCallback.UiAuthorizationError):
                    // Ten fields. Fields 0 and 6 are the two integer arguments, fields 1 to 5 are
                    // the activity without a message, and fields 7 to 9 are the validation result.
                    _controlCallback?.UiAuthorizationError(Number(f[0]),
                        new ActivityInfo { Handle = Number(f[1]), State = Parse<ActivityState>(f[2]), Phase = Number(f[3]), Type = Parse<ActivityType>(f[4]), FailureReason = Number(f[5]) },
                        Number(f[6]),
                        new ValidationResult { IsAuthorized = bool.Parse(f[7]), ErrorCode = Number(f[8]), IsPreValidated = bool.Parse(f[9]) });
                    break;
                default:
                    // Unknown events are logged at verbose level and ignored, so a script that
                    // sends extra events does not break this client.
                    Ts.TraceVerbose("Event not supported: " + eventName);
                    break;
            }
        }

        /// <summary>
        /// Each call sends the script object, the method name from nameof and the arguments in
        /// order, and the result is converted to T. Renaming a member here renames the script call.
        /// </summary>
        public bool BecomeController(CallbackState controlCallbackState) => Call<bool>(ScriptObject, nameof(BecomeController), controlCallbackState);
        public void ConfigureControlCallbacks(CallbackState controlCallbackState) => Call(ScriptObject, nameof(ConfigureControlCallbacks), controlCallbackState);
        public void StopBeingController() => Call(ScriptObject, nameof(StopBeingController));
        public bool ApplyDataUpdate() => Call<bool>(ScriptObject, nameof(ApplyDataUpdate));
        public AppUpdateData CheckForUpdate() => Call<AppUpdateData>(ScriptObject, nameof(CheckForUpdate));
        public RebootPendingReasons CheckRebootPending() => Call<RebootPendingReasons>(ScriptObject, nameof(CheckRebootPending));
        public void ClearAllProperties() => Call(ScriptObject, nameof(ClearAllProperties));
        public bool ConfigureAppInventoryActivity(int appInventoryActivityHandle, AppInventoryAmount amount) => Call<bool>(ScriptObject, nameof(ConfigureAppInventoryActivity), appInventoryActivityHandle, amount);
        public ActivityInfo CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount) => Call<ActivityInfo>(ScriptObject, nameof(CreateAppInventoryActivity), machineHandle, amount);
        public ActivityInfo CreateBuildChangeListsActivity(int fillTaskHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateBuildChangeListsActivity), fillTaskHandle);
        public ActivityInfo CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, string discoveryId) => Call<ActivityInfo>(ScriptObject, nameof(CreateDiscoveryActivity), transferMethodHandles, timeout, discoveryId);
        public ActivityInfo CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters) => Call<ActivityInfo>(ScriptObject, nameof(CreateExpandSnapshotActivity), esaParameters);
        public FillTaskData CreateFillTask(int oldMachineHandle, int newMachineHandle, int transferMethodHandle, string selectionRoots) => Call<FillTaskData>(ScriptObject, nameof(CreateFillTask), oldMachineHandle, newMachineHandle, transferMethodHandle, selectionRoots);
        public ActivityInfo CreateGenerateReportsActivity(int taskHandle, IEnumerable<ReportData> reports) => Call<ActivityInfo>(ScriptObject, nameof(CreateGenerateReportsActivity), taskHandle, reports);
        public ActivityInfo CreateGetSnapshotActivity(int transferMethodHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateGetSnapshotActivity), transferMethodHandle);
        public ActivityInfo CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId) => Call<ActivityInfo>(ScriptObject, nameof(CreateListenActivity), transferMethodHandles, discoveryId);
        public ActivityInfo CreateLoadMovingJournalActivity(int transferMethodHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateLoadMovingJournalActivity), transferMethodHandle);
        public ActivityInfo CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateSaveMovingVanActivity), fileTransferMethodHandle, fillTaskHandle);
        public ActivityInfo CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateSaveSnapshotActivity), fileTransferMethodHandle, machineHandle);
        public ActivityInfo CreateTransferActivity(TransferActivityParameters transferActivityParameters) => Call<ActivityInfo>(ScriptObject, nameof(CreateTransferActivity), transferActivityParameters);
        public int CreateTransferMethod(TransferMethodType tm) => Call<int>(ScriptObject, nameof(CreateTransferMethod), tm);
        public ActivityInfo CreateUndoActivity() => Call<ActivityInfo>(ScriptObject, nameof(CreateUndoActivity));
        public bool DeleteActivity(int activityHandle) => Call<bool>(ScriptObject, nameof(DeleteActivity), activityHandle);
        public bool DeleteMachine(int machineHandle) => Call<bool>(ScriptObject, nameof(DeleteMachine), machineHandle);
        public bool DeleteTask(int taskHandle) => Call<bool>(ScriptObject, nameof(DeleteTask), taskHandle);
        public bool DeleteTransferMethod(int transferMethodHandle) => Call<bool>(ScriptObject, nameof(DeleteTransferMethod), transferMethodHandle);
        public IDictionary<string, string> GetAllControllerProperties() => Call<IDictionary<string, string>>(ScriptObject, nameof(GetAllControllerProperties));
        public IEnumerable<ConnectableMachine> GetConnectableMachines(int discoveryActivityHandle) => Call<IEnumerable<ConnectableMachine>>(ScriptObject, nameof(GetConnectableMachines), discoveryActivityHandle);
        public string GetControllerProperty(string key) => Call<string>(ScriptObject, nameof(GetControllerProperty), key);
        public IEnumerable<TransferMethodType> GetDiscoveryTransferMethods() => Call<IEnumerable<TransferMethodType>>(ScriptObject, nameof(GetDiscoveryTransferMethods));
        public EngineLogData GetEngineLogData() => Call<EngineLogData>(ScriptObject, nameof(GetEngineLogData));
        public AuthorizationRequestData GetAuthorizationData() => Call<AuthorizationRequestData>(ScriptObject, nameof(GetAuthorizationData));
        public bool SetAuthorizationData(AuthorizationRequestData authRequest) => Call<bool>(ScriptObject, nameof(SetAuthorizationData), authRequest);
        public SslInfo GetLocalSslInfo() => Call<SslInfo>(ScriptObject, nameof(GetLocalSslInfo));
        public IEnumerable<NetworkInfo> GetNetworkInfos() => Call<IEnumerable<NetworkInfo>>(ScriptObject, nameof(GetNetworkInfos));
        public string GetPolicy(RequestedPage page) => Call<string>(ScriptObject, nameof(GetPolicy), page);
        public SecurityProductsData GetSecurityProducts() => Call<SecurityProductsData>(ScriptObject, nameof(GetSecurityProducts));
        /// <summary>
        /// Sends the same script method name as the three-argument overload further down, so on the
        /// target the two differ only by argument count.
        /// </summary>
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber) => Call<SerialNumberInfo>(ScriptObject, nameof(GetSerialNumberInfo), serialNumber);
        public SslInfo GetSslInfo(int networkTransferMethodHandle) => Call<SslInfo>(ScriptObject, nameof(GetSslInfo), networkTransferMethodHandle);
        public DateTime GetUndoTime() => Call<DateTime>(ScriptObject, nameof(GetUndoTime));
        public uint GetValidNetworkAdapterCount() => Call<uint>(ScriptObject, nameof(GetValidNetworkAdapterCount));
        public string GetWindowsOld() => Call<string>(ScriptObject, nameof(GetWindowsOld));
        public PcmoverState InitPcmoverApp(InitPcmoverData data) => Call<PcmoverState>(ScriptObject, nameof(InitPcmoverApp), data);
        public bool LaunchStartupAutoRun() => Call<bool>(ScriptObject, nameof(LaunchStartupAutoRun));
        public IEnumerable<CategoryDefinition> MachineGetCategories(int machineHandle, CategoryParameters categoryParameters, RequestedPage page) => Call<IEnumerable<CategoryDefinition>>(ScriptObject, nameof(MachineGetCategories), machineHandle, categoryParameters, page);
        public MachineDriveInfo MachineGetDriveInfo(int machineHandle) => Call<MachineDriveInfo>(ScriptObject, nameof(MachineGetDriveInfo), machineHandle);
        public IEnumerable<DriveSpaceData> MachineGetDriveSpace(int machineHandle) => Call<IEnumerable<DriveSpaceData>>(ScriptObject, nameof(MachineGetDriveSpace), machineHandle);
        public IEnumerable<ApplicationData> MachineGetApplications(int machineHandle, GetApplicationsParameters parameters, RequestedPage page) => Call<IEnumerable<ApplicationData>>(ScriptObject, nameof(MachineGetApplications), machineHandle, parameters, page);
        public IEnumerable<ApplicationData> MachineGetMicrosoftOfficeTrialApps(int machineHandle, GetApplicationsParameters parameters) => Call<IEnumerable<ApplicationData>>(ScriptObject, nameof(MachineGetMicrosoftOfficeTrialApps), machineHandle, parameters);
        public bool MarkUserDeferredComplete(string userName, string userSid) => Call<bool>(ScriptObject, nameof(MarkUserDeferredComplete), userName, userSid);
        public bool Reboot(uint delay) => Call<bool>(ScriptObject, nameof(Reboot), delay);
        public bool RefreshNetworkAdapters() => Call<bool>(ScriptObject, nameof(RefreshNetworkAdapters));
        public TestResultData RunTest(TestParameterData p) => Call<TestResultData>(ScriptObject, nameof(RunTest), p);
        public void SendCallbackReply(int replyHandle, int reply) => Call(ScriptObject, nameof(SendCallbackReply), replyHandle, reply);
        public void SetControllerProperty(string key, string value) => Call(ScriptObject, nameof(SetControllerProperty), key, value);
        public void SetEngineLogData(EngineLogData data) => Call(ScriptObject, nameof(SetEngineLogData), data);
        public bool SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info) => Call<bool>(ScriptObject, nameof(SetFileTransferMethodInfo), fileTransferMethodHandle, info);
        public bool SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData) => Call<bool>(ScriptObject, nameof(SetImageTransferMethodInfo), imageTransferMethodHandle, imageMapData);
        public bool SetNetworkTransferMethodInfo(int networkTransferMethodHandle, NetworkTransferMethodInfo info) => Call<bool>(ScriptObject, nameof(SetNetworkTransferMethodInfo), networkTransferMethodHandle, info);
        public bool SetPolicy(string p, int fullSize, bool firstPage, bool lastPage) => Call<bool>(ScriptObject, nameof(SetPolicy), p, fullSize, firstPage, lastPage);
        public PolicyData GetPolicyData() => Call<PolicyData>(ScriptObject, nameof(GetPolicyData));
        public void SetProductCulture(string language, string country) => Call(ScriptObject, nameof(SetProductCulture), language, country);
        public bool SetProxyAuth(string proxy, string username, string Password) => Call<bool>(ScriptObject, nameof(SetProxyAuth), proxy, username, Password);
        public void SetPublicProperty(string key, string value) => Call(ScriptObject, nameof(SetPublicProperty), key, value);
        public bool SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, WinUpgradeTransferMethodInfo info) => Call<bool>(ScriptObject, nameof(SetWinUpgradeTransferMethodInfo), winUpgradeTransferMethodHandle, info);
        public PcmoverState ShutdownPcmoverApp(bool terminateService) => Call<PcmoverState>(ScriptObject, nameof(ShutdownPcmoverApp), terminateService);
        public ActivityInfo StartActivity(int activityHandle) => Call<ActivityInfo>(ScriptObject, nameof(StartActivity), activityHandle);
        public ActivityInfo StopActivity(int activityHandle) => Call<ActivityInfo>(ScriptObject, nameof(StopActivity), activityHandle);
        public bool SuspendSleep(bool suspend) => Call<bool>(ScriptObject, nameof(SuspendSleep), suspend);
        public CustomizationData TaskChangeApplicationData(int taskHandle, ApplicationData data) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeApplicationData), taskHandle, data);
        public CustomizationData TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool? userSelected, string target, bool containerAllAppsOnly) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeContainerData), taskHandle, type, containerPath, itemName, isContainer, userSelected, target, containerAllAppsOnly);
        public CustomizationData TaskChangeDriveMapping(int taskHandle, DrivePair drivePair) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeDriveMapping), taskHandle, drivePair);
        public CustomizationData TaskChangeItemFilter(int taskHandle, ItemType type, int index, ItemFilterData filter) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeItemFilter), taskHandle, type, index, filter);
        public CustomizationData TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeMigrationItems), fillTaskHandle, items);
        public CustomizationData TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeMiscSetting), fillTaskHandle, setting);
        public CustomizationData TaskChangeUserMapping(int taskHandle, UserMapping userMapping) => Call<CustomizationData>(ScriptObject, nameof(TaskChangeUserMapping), taskHandle, userMapping);
        public ApplicationData TaskGetApplicationData(int taskHandle, ulong applicationId) => Call<ApplicationData>(ScriptObject, nameof(TaskGetApplicationData), taskHandle, applicationId);
        public IEnumerable<ApplicationData> TaskGetApplications(int taskHandle, GetApplicationsParameters parameters, RequestedPage page) => Call<IEnumerable<ApplicationData>>(ScriptObject, nameof(TaskGetApplications), taskHandle, parameters, page);
        public AuthorizationInfo TaskGetAuthorizationInfo(int taskHandle) => Call<AuthorizationInfo>(ScriptObject, nameof(TaskGetAuthorizationInfo), taskHandle);
        public IEnumerable<TransferrableCategoryDefinition> TaskGetCategories(int taskHandle, CategoryParameters categoryParameters, RequestedPage page) => Call<IEnumerable<TransferrableCategoryDefinition>>(ScriptObject, nameof(TaskGetCategories), taskHandle, categoryParameters, page);
        public DriveData TaskGetDriveData(int taskHandle) => Call<DriveData>(ScriptObject, nameof(TaskGetDriveData), taskHandle);
        public IEnumerable<ItemFilterData> TaskGetItemFilters(int taskHandle, ItemType type) => Call<IEnumerable<ItemFilterData>>(ScriptObject, nameof(TaskGetItemFilters), taskHandle, type);
        public MigrationItemsOption? TaskGetMigrationItems(int fillTaskHandle) => Call<MigrationItemsOption?>(ScriptObject, nameof(TaskGetMigrationItems), fillTaskHandle);
        public MiscSettingsData TaskGetMiscSettings(int fillTaskHandle, string uiCultureName) => Call<MiscSettingsData>(ScriptObject, nameof(TaskGetMiscSettings), fillTaskHandle, uiCultureName);
        public IEnumerable<string> TaskGetRedistPackages(int unloadTaskHandle) => Call<IEnumerable<string>>(ScriptObject, nameof(TaskGetRedistPackages), unloadTaskHandle);
        public TaskStats TaskGetStats(int taskHandle, bool includeDriveSpace) => Call<TaskStats>(ScriptObject, nameof(TaskGetStats), taskHandle, includeDriveSpace);
        public TransferContainerData TaskGetTransferContainerData(int taskHandle, ItemType type, CategoryDefinition category, string path, CountDetail countDetail, RequestedPage page) => Call<TransferContainerData>(ScriptObject, nameof(TaskGetTransferContainerData), taskHandle, type, category, path, countDetail, page);
        public TransferrableContainerData TaskGetTransferrableContainerData(int taskHandle, ItemType type, string path, bool withinBranch, CountDetail countDetail, bool includeTargets, bool allAppsOnly, RequestedPage page) => Call<TransferrableContainerData>(ScriptObject, nameof(TaskGetTransferrableContainerData), taskHandle, type, path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
        public UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly) => Call<UserMappings>(ScriptObject, nameof(TaskGetUserMappings), taskHandle, regularUsersOnly);
        public FinishTransferData TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot) => Call<FinishTransferData>(ScriptObject, nameof(TaskPerformPostTransferActions), taskHandle, dlmgrReboot);
        public bool TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest) => Call<bool>(ScriptObject, nameof(TaskPrepareAuthorization), taskHandle, authRequest);
        public CustomizationData TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, string itemName, bool isContainer, bool containerAllAppsOnly) => Call<CustomizationData>(ScriptObject, nameof(TaskRemoveRedirection), taskHandle, type, containerPath, itemName, isContainer, containerAllAppsOnly);
        public TaskAlertData PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType) => Call<TaskAlertData>(ScriptObject, nameof(PolicyGetInteractiveAlert), alertType);
        public CustomizationData TaskSetUserPassword(int taskHandle, UserDetail user, string password) => Call<CustomizationData>(ScriptObject, nameof(TaskSetUserPassword), taskHandle, user, password);
        public bool TaskSetVanPassword(int taskHandle, string password) => Call<bool>(ScriptObject, nameof(TaskSetVanPassword), taskHandle, password);
        public CustomizationData TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2) => Call<CustomizationData>(ScriptObject, nameof(TaskSwapItemFilters), taskHandle, type, index1, index2);
        public bool TaskUploadApplicationReport(int taskHandle) => Call<bool>(ScriptObject, nameof(TaskUploadApplicationReport), taskHandle);
        public string GetDefaultCertificateName() => Call<string>(ScriptObject, nameof(GetDefaultCertificateName));
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure) => Call<bool>(ScriptObject, nameof(AddRemoteMachine), machine, discoveryId, bSecure);
        public bool SetDirection(ConnectableMachine remoteMachine) => Call<bool>(ScriptObject, nameof(SetDirection), remoteMachine);
        /// <summary>
        /// Same script name as the one-argument GetSerialNumberInfo above, so only the argument
        /// count tells them apart.
        /// </summary>
        public SerialNumberInfo GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId) => Call<SerialNumberInfo>(ScriptObject, nameof(GetSerialNumberInfo), serialNumber, validationType, subEditionId);
        public ActivityInfo CreateConnectionActivity(ConnectionActivityParameters connectionParams) => Call<ActivityInfo>(ScriptObject, nameof(CreateConnectionActivity), connectionParams);
        public ActivityInfo CreateReceiverActivity(int transferMethodHandle) => Call<ActivityInfo>(ScriptObject, nameof(CreateReceiverActivity), transferMethodHandle);
        public IEnumerable<ConnectionCandidate> GetConnectionCandidates(int connectionActivityHandle) => Call<IEnumerable<ConnectionCandidate>>(ScriptObject, nameof(GetConnectionCandidates), connectionActivityHandle);
        public bool AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo) => Call<bool>(ScriptObject, nameof(AddMachine), connectionActivityHandle, connectionInfo);
        public bool SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole) => Call<bool>(ScriptObject, nameof(SetRoles), connectionActivityHandle, connectionInfo, localRole, remoteRole);
        public bool PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo) => Call<bool>(ScriptObject, nameof(PrepareConnectionForTransfer), connectionActivityHandle, connectionInfo);
        public SslInfo GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo) => Call<SslInfo>(ScriptObject, nameof(GetConnectionSslInfo), connectionActivityHandle, connectionInfo);
        public bool TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType, TaskAlertData interactiveAlert, string statusMessage) => Call<bool>(ScriptObject, nameof(TaskPostAlerts), taskHandle, alertType, interactiveAlert, statusMessage);
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) => Call(ScriptObject, nameof(ConfigureMonitorCallbacks), monitorCallbackState);
        /// <summary>
        /// The read-only engine queries that PcmoverQueryClient makes over a WCF channel, sent here
        /// through the script object instead.
        /// </summary>
        public ActivityInfo GetActivityInfo(int activityHandle) => Call<ActivityInfo>(ScriptObject, nameof(GetActivityInfo), activityHandle);
        public int GetActivityMachineHandle(int machineActivityHandle) => Call<int>(ScriptObject, nameof(GetActivityMachineHandle), machineActivityHandle);
        public ProgressInfo GetActivityProgressInfo(int activityHandle) => Call<ProgressInfo>(ScriptObject, nameof(GetActivityProgressInfo), activityHandle);
        public int GetActivityTaskHandle(int taskActivityHandle) => Call<int>(ScriptObject, nameof(GetActivityTaskHandle), taskActivityHandle);
        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) => Call<int>(ScriptObject, nameof(GetActivityTransferMethodHandle), transferMethodActivityHandle);
        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle) => Call<IEnumerable<int>>(ScriptObject, nameof(GetActivityTransferMethodHandles), transferMethodsActivityHandle);
        public IEnumerable<ActivityInfo> GetAllActivityInfo() => Call<IEnumerable<ActivityInfo>>(ScriptObject, nameof(GetAllActivityInfo));
        public IEnumerable<MachineData> GetAllMachineData() => Call<IEnumerable<MachineData>>(ScriptObject, nameof(GetAllMachineData));
        public IDictionary<string, string> GetAllPublicProperties() => Call<IDictionary<string, string>>(ScriptObject, nameof(GetAllPublicProperties));
        public IEnumerable<PcmTaskData> GetAllTaskData() => Call<IEnumerable<PcmTaskData>>(ScriptObject, nameof(GetAllTaskData));
        public IEnumerable<TransferMethodData> GetAllTransferMethodData() => Call<IEnumerable<TransferMethodData>>(ScriptObject, nameof(GetAllTransferMethodData));
        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle) => Call<AppInventoryStatus>(ScriptObject, nameof(GetAppInventoryActivityStatus), appInventoryActivityHandle);
        public string GetDownloadManagerEndpointAddress(ServiceType serviceType) => Call<string>(ScriptObject, nameof(GetDownloadManagerEndpointAddress), serviceType);
        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle) => Call<ExpandSnapshotActivityParameters>(ScriptObject, nameof(GetExpandSnapshotActivityParameters), expandSnapshotActivityHandle);
        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle) => Call<FileTransferMethodInfo>(ScriptObject, nameof(GetFileTransferMethodInfo), fileTransferMethodHandle);
        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle) => Call<IEnumerable<ReportData>>(ScriptObject, nameof(GetGenerateReportsActivityData), generateReportsActivityHandle);
        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle) => Call<ImageMapData>(ScriptObject, nameof(GetImageTransferMethodInfo), imageTransferMethodHandle);
        public InitPcmoverData GetInitPcmoverData() => Call<InitPcmoverData>(ScriptObject, nameof(GetInitPcmoverData));
        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle) => Call<AppInventoryAmount?>(ScriptObject, nameof(GetMachineAppInventoryAmount), machineHandle);
        public MachineData GetMachineData(int machineHandle) => Call<MachineData>(ScriptObject, nameof(GetMachineData), machineHandle);
        public IEnumerable<UserDetail> GetMachineUsers(int machineHandle) => Call<IEnumerable<UserDetail>>(ScriptObject, nameof(GetMachineUsers), machineHandle);
        public NetworkStatsData GetNetworkStats() => Call<NetworkStatsData>(ScriptObject, nameof(GetNetworkStats));
        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) => Call<NetworkTransferMethodInfo>(ScriptObject, nameof(GetNetworkTransferMethodInfo), networkTransferMethodHandle);
        public string GetPublicProperty(string key) => Call<string>(ScriptObject, nameof(GetPublicProperty), key);
        public PcmoverStatusInfo GetPcmoverStatus() => Call<PcmoverStatusInfo>(ScriptObject, nameof(GetPcmoverStatus));
        public Version GetPcmoverVersion() => Call<Version>(ScriptObject, nameof(GetPcmoverVersion));
        public PcmTaskData GetTaskData(int taskHandle) => Call<PcmTaskData>(ScriptObject, nameof(GetTaskData), taskHandle);
        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly) => Call<TaskSummaryData>(ScriptObject, nameof(GetTaskSummaryData), taskHandle, regularUsersOnly);
        public TransferProcessResult GetTaskTransferResult(int taskHandle) => Call<TransferProcessResult>(ScriptObject, nameof(GetTaskTransferResult), taskHandle);
        public MachineData GetThisMachine() => Call<MachineData>(ScriptObject, nameof(GetThisMachine));
        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) => Call<TransferActivityParameters>(ScriptObject, nameof(GetTransferActivityParameters), transferActivityHandle);
        public TransferMethodData GetTransferMethodData(int transferMethodHandle) => Call<TransferMethodData>(ScriptObject, nameof(GetTransferMethodData), transferMethodHandle);
        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle) => Call<TransferSpeeds>(ScriptObject, nameof(GetTransferSpeeds), transferActivityHandle);
        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle) => Call<WinUpgradeTransferMethodInfo>(ScriptObject, nameof(GetWinUpgradeTransferMethodInfo), winUpgradeTransferMethodHandle);
    }
}
