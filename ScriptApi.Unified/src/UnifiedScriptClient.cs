/*
 * Presents one object that answers the control, monitor, query, download and loader contracts by
 * sending each call to one of three script clients. It also runs two scripts of its own through
 * the inherited channel. The constructor builds a control client, a loader client and a download
 * client once, all over the same inherited ChannelBase and uri and with the same trace source.
 * Nearly every member is an explicit interface implementation that forwards its arguments
 * unchanged and returns whatever the matching client returns. Nothing catches exceptions here, so
 * a failure in a client reaches the caller as it was thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.ScriptApi;
using Elretra.Pcmover.ScriptApi.Pcmover;
using Elretra.Pcmover.ScriptApi.Loader;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using System.Collections.ObjectModel;
using Elretra.Download.Contracts;
using Elretra.Pcmover.ScriptApi.Download;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace ScriptApi.Unified
{
    /// <summary>
    /// Most members are explicit interface implementations, so a caller holding a
    /// UnifiedScriptClient reference must cast to the interface to reach them. That is also what
    /// keeps same-named members of different contracts apart: BecomeController,
    /// StopBeingController, ConfigureControlCallbacks and ConfigureMonitorCallbacks each exist once
    /// for the Pcmover side and once for the download side. Each copy is routed to its own client.
    /// Only GetAvailableContracts, ConfigureMonitorCallbacksUnified, GetDefaultCertificateName,
    /// AddRemoteMachine and SetDirection are public, so they can be called on the class type
    /// directly.
    /// </summary>
    public class UnifiedScriptClient : UnifiedScriptClientBase,
        IPcmoverUnified, ITopUnified, IPcmoverControl, IPcmoverMonitor,
        IPcmoverQuery, IDownloadControl, IDownloadMonitor, IDownloadQuery,
        IPcmoverLoaderBase
    {
        /// <summary>
        /// The base constructor runs before this body, so ChannelBase is already set when the three
        /// clients below are built. The clients are stored in get-only auto-properties, which the
        /// language lets only a constructor assign, so each client lives for the whole life of this
        /// object.
        /// </summary>
        public UnifiedScriptClient(Uri uri, IPcmoverUnifiedCallback unifiedCallback, LlTraceSource ts) : 
            base(uri, unifiedCallback, ts)
        {
            // The same unifiedCallback object fills both callback parameters, and the third
            // argument is passed as null. This single instance later serves every IPcmoverControl,
            // IPcmoverMonitor and IPcmoverQuery call through the alias properties further down.
            PcmoverControlChannel = new PcmoverControlScriptClient(ChannelBase, uri, null,
                unifiedCallback, unifiedCallback, ts);

            // The loader client takes no callback, unlike the other two clients, so loader calls
            // here reach the caller only through return values.
            PcmoverLoadChannel = new LoaderScriptClient(ChannelBase, uri, ts);
         
            // As with the control client, unifiedCallback is passed twice. All download control,
            // monitor and query calls later go through this one instance.
            DownloadControlChannel = new DownloadControlScriptClient(ChannelBase, uri, unifiedCallback, unifiedCallback, ts);
        }

        /// <summary>
        /// Unlike the IPcmoverMonitor and IDownloadMonitor versions further down, this builds and
        /// runs a script itself on Channel instead of going through a script client.
        /// </summary>
        public void ConfigureMonitorCallbacksUnified(CallbackState state)
        {
            // The enum is cast to int, so the template receives the numeric value, not the member
            // name. For example, a state whose underlying value is 3 fills a {0} placeholder with
            // "3". Any literal brace in the template has to be doubled, or string.Format throws
            // FormatException.
            string script = string.Format(UnifiedScripts.ConfigureMonitorCallbacksUnified, (int) state);
            // The script's result string is discarded, so the caller gets no confirmation back
            // from this call.
            Channel.InvokeScript(script);
        }
       
        public AvailablePcmoverContracts GetAvailableContracts()
        {
            // The script takes no arguments, so the template is sent as is, without a
            // string.Format step.
            string res = Channel.InvokeScript(UnifiedScripts.GetAvailableContracts);
            // The raw string the script returns is turned into the flags-style enum by the
            // inherited helper; any failure in that conversion surfaces here.
            return ScriptResultToEnum<AvailablePcmoverContracts>(res);
        }

        #region IPcmoverControl/IPcmoverMonitor/IPcmoverQuery

        /// <summary>
        /// Declared as IPcmoverControl, not as the concrete script client type, so this class can
        /// only reach what that interface and the interfaces it inherits expose.
        /// </summary>
        private IPcmoverControl PcmoverControlChannel { get; }

        /// <summary>
        /// Like the members that follow, this forwards the handle and the reply unchanged; no
        /// checks on the values are made at this layer.
        /// </summary>
        void IPcmoverControl.SendCallbackReply(int replyHandle, int reply)
        {
            PcmoverControlChannel.SendCallbackReply(replyHandle, reply);
        }

        TestResultData IPcmoverControl.RunTest(TestParameterData p)
        {
            return PcmoverControlChannel.RunTest(p);
        }

        /// <summary>
        /// The paging arguments fullSize, firstPage and lastPage pass straight through. This class
        /// does no splitting or joining of the policy text, so a caller sending it in pieces has to
        /// set those flags on each call itself.
        /// </summary>
        bool IPcmoverControl.SetPolicy(string p, int fullSize, bool firstPage, bool lastPage)
        {
            return PcmoverControlChannel.SetPolicy(p, fullSize, firstPage, lastPage);
        }

        /// <summary>
        /// The RequestedPage value is handed to the control client as given; any slicing of the
        /// result happens there, not here.
        /// </summary>
        string IPcmoverControl.GetPolicy(RequestedPage page)
        {
            return PcmoverControlChannel.GetPolicy(page);
        }

        PcmoverState IPcmoverControl.InitPcmoverApp(InitPcmoverData data)
        {
            return PcmoverControlChannel.InitPcmoverApp(data);
        }

        /// <summary>
        /// The returned PcmoverState comes from the control client; terminateService is forwarded
        /// without being looked at here.
        /// </summary>
        PcmoverState IPcmoverControl.ShutdownPcmoverApp(bool terminateService)
        {
            return PcmoverControlChannel.ShutdownPcmoverApp(terminateService);
        }

        /// <summary>
        /// The dictionary is returned just as the control client hands it back; this layer makes no
        /// copy of its own.
        /// </summary>
        IDictionary<string, string> IPcmoverControl.GetAllControllerProperties()
        {
            return PcmoverControlChannel.GetAllControllerProperties();
        }

        string IPcmoverControl.GetControllerProperty(string key)
        {
            return PcmoverControlChannel.GetControllerProperty(key);
        }

        void IPcmoverControl.SetControllerProperty(string key, string value)
        {
            PcmoverControlChannel.SetControllerProperty(key, value);
        }

        void IPcmoverControl.SetPublicProperty(string key, string value)
        {
            PcmoverControlChannel.SetPublicProperty(key, value);
        }

        void IPcmoverControl.ClearAllProperties()
        {
            PcmoverControlChannel.ClearAllProperties();
        }

        PolicyData IPcmoverControl.GetPolicyData()
        {
            return PcmoverControlChannel.GetPolicyData();
        }

        void IPcmoverControl.SetProductCulture(string language, string country)
        {
            PcmoverControlChannel.SetProductCulture(language, country);
        }

        AuthorizationRequestData IPcmoverControl.GetAuthorizationData()
        {
            return PcmoverControlChannel.GetAuthorizationData();
        }

        bool IPcmoverControl.SetAuthorizationData(AuthorizationRequestData authRequest)
        {
            return PcmoverControlChannel.SetAuthorizationData(authRequest);
        }

        /// <summary>
        /// One of two GetSerialNumberInfo overloads; this one takes only the serial number, and the
        /// three-argument form further down goes to the same control client.
        /// </summary>
        SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber)
        {
            return PcmoverControlChannel.GetSerialNumberInfo(serialNumber);
        }

        /// <summary>
        /// Declared public rather than explicit, so the compiler maps the matching IPcmoverControl
        /// member to this method and it can also be called without a cast.
        /// </summary>
        public string GetDefaultCertificateName()
        {
            return PcmoverControlChannel.GetDefaultCertificateName();
        }

        AppUpdateData IPcmoverControl.CheckForUpdate()
        {
            return PcmoverControlChannel.CheckForUpdate();
        }

        bool IPcmoverControl.ApplyDataUpdate()
        {
            return PcmoverControlChannel.ApplyDataUpdate();
        }

        void IPcmoverControl.SetEngineLogData(EngineLogData data)
        {
            PcmoverControlChannel.SetEngineLogData(data);
        }

        EngineLogData IPcmoverControl.GetEngineLogData()
        {
            return PcmoverControlChannel.GetEngineLogData();
        }

        /// <summary>
        /// The DateTime comes back unchanged, with whatever Kind the control client set; no
        /// time-zone handling happens at this layer.
        /// </summary>
        DateTime IPcmoverControl.GetUndoTime()
        {
            return PcmoverControlChannel.GetUndoTime();
        }

        string IPcmoverControl.GetWindowsOld()
        {
            return PcmoverControlChannel.GetWindowsOld();
        }

        SecurityProductsData IPcmoverControl.GetSecurityProducts()
        {
            return PcmoverControlChannel.GetSecurityProducts();
        }

        bool IPcmoverControl.SuspendSleep(bool suspend)
        {
            return PcmoverControlChannel.SuspendSleep(suspend);
        }

        bool IPcmoverControl.Reboot(uint delay)
        {
            return PcmoverControlChannel.Reboot(delay);
        }

        /// <summary>
        /// The proxy credentials pass through as plain strings; this class neither stores nor
        /// changes them.
        /// </summary>
        bool IPcmoverControl.SetProxyAuth(string proxy, string username, string Password)
        {
            return PcmoverControlChannel.SetProxyAuth(proxy, username, Password);
        }

        IEnumerable<NetworkInfo> IPcmoverControl.GetNetworkInfos()
        {
            return PcmoverControlChannel.GetNetworkInfos();
        }

        RebootPendingReasons IPcmoverControl.CheckRebootPending()
        {
            return PcmoverControlChannel.CheckRebootPending();
        }

        bool IPcmoverControl.LaunchStartupAutoRun()
        {
            return PcmoverControlChannel.LaunchStartupAutoRun();
        }

        bool IPcmoverControl.MarkUserDeferredComplete(string userName, string userSid)
        {
            return PcmoverControlChannel.MarkUserDeferredComplete(userName, userSid);
        }

        #region machine

        /// <summary>
        /// Machine handles are plain ints obtained from other calls such as GetAllMachineData or
        /// GetThisMachine; nothing in this region checks them before forwarding.
        /// </summary>
        bool IPcmoverControl.DeleteMachine(int machineHandle)
        {
            return PcmoverControlChannel.DeleteMachine(machineHandle);
        }

        /// <summary>
        /// Category parameters and page are passed through together, so each page request costs one
        /// call to the control client.
        /// </summary>
        IEnumerable<CategoryDefinition> IPcmoverControl.MachineGetCategories(int machineHandle, 
            CategoryParameters categoryParameters, RequestedPage page)
        {
            return PcmoverControlChannel.MachineGetCategories(machineHandle, categoryParameters, page);
        }

        IEnumerable<DriveSpaceData> IPcmoverControl.MachineGetDriveSpace(int machineHandle)
        {
            return PcmoverControlChannel.MachineGetDriveSpace(machineHandle);
        }

        MachineDriveInfo IPcmoverControl.MachineGetDriveInfo(int machineHandle)
        {
            return PcmoverControlChannel.MachineGetDriveInfo(machineHandle);
        }

        IEnumerable<ApplicationData> IPcmoverControl.MachineGetApplications(int machineHandle, 
            GetApplicationsParameters parameters, RequestedPage page)
        {
            return PcmoverControlChannel.MachineGetApplications(machineHandle, parameters, page);
        }

        IEnumerable<ApplicationData> IPcmoverControl.MachineGetMicrosoftOfficeTrialApps(int machineHandle, 
            GetApplicationsParameters parameters)
        {
            return PcmoverControlChannel.MachineGetMicrosoftOfficeTrialApps(machineHandle, parameters);
        }

        #endregion

        #region TransferMethod

        /// <summary>
        /// The int returned here is the handle that the transfer-method, discovery, listen and
        /// snapshot methods below take as their handle arguments.
        /// </summary>
        int IPcmoverControl.CreateTransferMethod(TransferMethodType tm)
        {
            return PcmoverControlChannel.CreateTransferMethod(tm);
        }

        IEnumerable<TransferMethodType> IPcmoverControl.GetDiscoveryTransferMethods()
        {
            return PcmoverControlChannel.GetDiscoveryTransferMethods();
        }

        /// <summary>
        /// Whether a handle that was already deleted gives false or an exception is decided by the
        /// control client; this method only relays its result.
        /// </summary>
        bool IPcmoverControl.DeleteTransferMethod(int transferMethodHandle)
        {
            return PcmoverControlChannel.DeleteTransferMethod(transferMethodHandle);
        }

        bool IPcmoverControl.SetNetworkTransferMethodInfo(int networkTransferMethodHandle, 
            NetworkTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetNetworkTransferMethodInfo(networkTransferMethodHandle, info);
        }

        SslInfo IPcmoverControl.GetSslInfo(int networkTransferMethodHandle)
        {
            return PcmoverControlChannel.GetSslInfo(networkTransferMethodHandle);
        }

        SslInfo IPcmoverControl.GetLocalSslInfo()
        {
            return PcmoverControlChannel.GetLocalSslInfo();
        }
 
        bool IPcmoverControl.SetImageTransferMethodInfo(int imageTransferMethodHandle, ImageMapData imageMapData)
        {
            return PcmoverControlChannel.SetImageTransferMethodInfo(imageTransferMethodHandle, imageMapData);
        }

        bool IPcmoverControl.SetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle, 
            WinUpgradeTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle, info);
        }

        bool IPcmoverControl.SetFileTransferMethodInfo(int fileTransferMethodHandle, FileTransferMethodInfo info)
        {
            return PcmoverControlChannel.SetFileTransferMethodInfo(fileTransferMethodHandle, info);
        }

        bool IPcmoverControl.RefreshNetworkAdapters()
        {
            return PcmoverControlChannel.RefreshNetworkAdapters();
        }

        uint IPcmoverControl.GetValidNetworkAdapterCount()
        {
            return PcmoverControlChannel.GetValidNetworkAdapterCount();
        }

        #endregion

        #region Activity

        ActivityInfo IPcmoverControl.StartActivity(int activityHandle)
        {
            return PcmoverControlChannel.StartActivity(activityHandle);
        }

        ActivityInfo IPcmoverControl.StopActivity(int activityHandle)
        {
            return PcmoverControlChannel.StopActivity(activityHandle);
        }
        bool IPcmoverControl.DeleteActivity(int activityHandle)
        {
            return PcmoverControlChannel.DeleteActivity(activityHandle);
        }

        ActivityInfo IPcmoverControl.CreateAppInventoryActivity(int machineHandle, AppInventoryAmount amount)
        {
            return PcmoverControlChannel.CreateAppInventoryActivity(machineHandle, amount);
        }

        bool IPcmoverControl.ConfigureAppInventoryActivity(int appInventoryActivityHandle,
            AppInventoryAmount amount)
        {
            return PcmoverControlChannel.ConfigureAppInventoryActivity(appInventoryActivityHandle, amount);
        }

        /// <summary>
        /// The handle sequence is handed over as the same IEnumerable without being enumerated
        /// here; timeout and discoveryId are also forwarded unchecked.
        /// </summary>
        ActivityInfo IPcmoverControl.CreateDiscoveryActivity(IEnumerable<int> transferMethodHandles, int timeout, 
            string discoveryId)
        {
            return PcmoverControlChannel.CreateDiscoveryActivity(transferMethodHandles, timeout, discoveryId);
        }

        IEnumerable<ConnectableMachine> IPcmoverControl.GetConnectableMachines(int discoveryActivityHandle)
        {
            return PcmoverControlChannel.GetConnectableMachines(discoveryActivityHandle);
        }

        /// <summary>
        /// Public, like SetDirection, so it is callable without casting to IPcmoverControl; the
        /// discoveryId passed here goes to the control client unchanged.
        /// </summary>
        public bool AddRemoteMachine(ConnectableMachine machine, string discoveryId, bool bSecure)
        {
            return PcmoverControlChannel.AddRemoteMachine(machine, discoveryId, bSecure);
        }

        /// <summary>
        /// The three-argument overload of GetSerialNumberInfo; validationType and subEditionId are
        /// forwarded without checks at this layer.
        /// </summary>
        SerialNumberInfo IPcmoverControl.GetSerialNumberInfo(string serialNumber, int validationType, string subEditionId)
        {
            return PcmoverControlChannel.GetSerialNumberInfo(serialNumber, validationType, subEditionId);
        }

        ActivityInfo IPcmoverControl.CreateConnectionActivity(ConnectionActivityParameters connectionParams)
        {
            return PcmoverControlChannel.CreateConnectionActivity(connectionParams);
        }

        ActivityInfo IPcmoverControl.CreateReceiverActivity(int transferMethodHandle)
        {
            return PcmoverControlChannel.CreateReceiverActivity(transferMethodHandle);
        }

        IEnumerable<ConnectionCandidate> IPcmoverControl.GetConnectionCandidates(int connectionActivityHandle)
        {
            return PcmoverControlChannel.GetConnectionCandidates(connectionActivityHandle);
        }

        bool IPcmoverControl.AddMachine(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            return PcmoverControlChannel.AddMachine(connectionActivityHandle, connectionInfo);
        }

        /// <summary>
        /// The local role and the remote role use two different enum types, so swapping them would
        /// fail to compile rather than send the wrong value.
        /// </summary>
        bool IPcmoverControl.SetRoles(int connectionActivityHandle, ConnectionInfo connectionInfo, CommandRole localRole, TransferRole remoteRole)
        {
            return PcmoverControlChannel.SetRoles(connectionActivityHandle, connectionInfo, localRole, remoteRole);
        }

        bool IPcmoverControl.PrepareConnectionForTransfer(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            return PcmoverControlChannel.PrepareConnectionForTransfer(connectionActivityHandle, connectionInfo);
        }

        SslInfo IPcmoverControl.GetConnectionSslInfo(int connectionActivityHandle, ConnectionInfo connectionInfo)
        {
            return PcmoverControlChannel.GetConnectionSslInfo(connectionActivityHandle, connectionInfo);
        }

        ActivityInfo IPcmoverControl.CreateSaveSnapshotActivity(int fileTransferMethodHandle, int machineHandle)
        {
            return PcmoverControlChannel.CreateSaveSnapshotActivity(fileTransferMethodHandle, machineHandle);
        }

        ActivityInfo IPcmoverControl.CreateGetSnapshotActivity(int transferMethodHandle)
        {
            return PcmoverControlChannel.CreateGetSnapshotActivity(transferMethodHandle);
        }

        ActivityInfo IPcmoverControl.CreateBuildChangeListsActivity(int fillTaskHandle)
        {
            return PcmoverControlChannel.CreateBuildChangeListsActivity(fillTaskHandle);
        }

        ActivityInfo IPcmoverControl.CreateSaveMovingVanActivity(int fileTransferMethodHandle, int fillTaskHandle)
        {
            return PcmoverControlChannel.CreateSaveMovingVanActivity(fileTransferMethodHandle, fillTaskHandle);
        }

        ActivityInfo IPcmoverControl.CreateTransferActivity(TransferActivityParameters transferActivityParameters)
        {
            return PcmoverControlChannel.CreateTransferActivity(transferActivityParameters);
        }

        ActivityInfo IPcmoverControl.CreateListenActivity(IEnumerable<int> transferMethodHandles, string discoveryId)
        {
            return PcmoverControlChannel.CreateListenActivity(transferMethodHandles, discoveryId);
        }

        /// <summary>
        /// Public rather than explicit, so this method satisfies the IPcmoverControl member and can
        /// also be called on the class directly.
        /// </summary>
        public bool SetDirection(ConnectableMachine remoteMachine)
        {
            return PcmoverControlChannel.SetDirection(remoteMachine);
        }

        ActivityInfo IPcmoverControl.CreateUndoActivity()
        {
            return PcmoverControlChannel.CreateUndoActivity();
        }

        ActivityInfo IPcmoverControl.CreateExpandSnapshotActivity(ExpandSnapshotActivityParameters esaParameters)
        {
            return PcmoverControlChannel.CreateExpandSnapshotActivity(esaParameters);
        }

        ActivityInfo IPcmoverControl.CreateGenerateReportsActivity(int taskHandle,
            IEnumerable<ReportData> reports)
        {
            return PcmoverControlChannel.CreateGenerateReportsActivity(taskHandle, reports);
        }

        ActivityInfo IPcmoverControl.CreateLoadMovingJournalActivity(int transferMethodHandle)
        {
            return PcmoverControlChannel.CreateLoadMovingJournalActivity(transferMethodHandle);
        }

        #endregion

        #region Task

        /// <summary>
        /// All three handles and selectionRoots pass straight through in this order; since every
        /// handle is an int, swapping the old and new machine handles would still compile.
        /// </summary>
        FillTaskData IPcmoverControl.CreateFillTask(int oldMachineHandle, int newMachineHandle, 
            int transferMethodHandle, string selectionRoots)
        {
            return PcmoverControlChannel.CreateFillTask(oldMachineHandle, newMachineHandle, transferMethodHandle, 
                selectionRoots);
        }

        bool IPcmoverControl.DeleteTask(int taskHandle)
        {
            return PcmoverControlChannel.DeleteTask(taskHandle);
        }

        #region Task Misc Settings

        /// <summary>
        /// The nullable result passes through as is, so a null from the control client reaches the
        /// caller unchanged.
        /// </summary>
        MigrationItemsOption? IPcmoverControl.TaskGetMigrationItems(int fillTaskHandle)
        {
            return PcmoverControlChannel.TaskGetMigrationItems(fillTaskHandle);
        }

        CustomizationData IPcmoverControl.TaskChangeMigrationItems(int fillTaskHandle, MigrationItemsOption items)
        {
            return PcmoverControlChannel.TaskChangeMigrationItems(fillTaskHandle, items);
        }

        MiscSettingsData IPcmoverControl.TaskGetMiscSettings(int fillTaskHandle, string uiCultureName)
        {
            return PcmoverControlChannel.TaskGetMiscSettings(fillTaskHandle, uiCultureName);
        }

        CustomizationData IPcmoverControl.TaskChangeMiscSetting(int fillTaskHandle, MiscSettingData setting)
        {
            return PcmoverControlChannel.TaskChangeMiscSetting(fillTaskHandle, setting);
        }

        #endregion

        #region Task AppData - for the Applications tab

        IEnumerable<ApplicationData> IPcmoverControl.TaskGetApplications(int taskHandle, 
            GetApplicationsParameters parameters, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetApplications(taskHandle, parameters, page);
        }

        ApplicationData IPcmoverControl.TaskGetApplicationData(int taskHandle, ulong applicationId)
        {
            return PcmoverControlChannel.TaskGetApplicationData(taskHandle, applicationId);
        }

        CustomizationData IPcmoverControl.TaskChangeApplicationData(int taskHandle, ApplicationData data)
        {
            return PcmoverControlChannel.TaskChangeApplicationData(taskHandle, data);
        }


        #endregion

        #region Task User - for the Users tab

        UserMappings IPcmoverControl.TaskGetUserMappings(int taskHandle, bool regularUsersOnly)
        {
            return PcmoverControlChannel.TaskGetUserMappings(taskHandle, regularUsersOnly);
        }

        CustomizationData IPcmoverControl.TaskChangeUserMapping(int taskHandle, UserMapping userMapping)
        {
            return PcmoverControlChannel.TaskChangeUserMapping(taskHandle, userMapping);
        }

        /// <summary>
        /// The password is forwarded as a plain string together with the UserDetail; this layer
        /// keeps no copy.
        /// </summary>
        CustomizationData IPcmoverControl.TaskSetUserPassword(int taskHandle, UserDetail user, string password)
        {
            return PcmoverControlChannel.TaskSetUserPassword(taskHandle, user, password);
        }

        #endregion

        #region Task Drives - for the Drives Tab

        DriveData IPcmoverControl.TaskGetDriveData(int taskHandle)
        {
            return PcmoverControlChannel.TaskGetDriveData(taskHandle);
        }

        CustomizationData IPcmoverControl.TaskChangeDriveMapping(int taskHandle, DrivePair drivePair)
        {
            return PcmoverControlChannel.TaskChangeDriveMapping(taskHandle, drivePair);
        }

        #endregion

        #region Task CategoryData - for the Settings and Data trees

        /// <summary>
        /// The eight arguments are forwarded in the same order. withinBranch, includeTargets and
        /// allAppsOnly are all bool, so a wrongly ordered call compiles silently.
        /// </summary>
        TransferrableContainerData IPcmoverControl.TaskGetTransferrableContainerData(int taskHandle, 
            ItemType type, string path, bool withinBranch, CountDetail countDetail, 
            bool includeTargets, bool allAppsOnly, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetTransferrableContainerData(taskHandle, type, 
                path, withinBranch, countDetail, includeTargets, allAppsOnly, page);
        }

        /// <summary>
        /// userSelected is a nullable bool, so null passes through as a separate third value next
        /// to true and false. The other bools sit side by side, so their order needs care when
        /// editing.
        /// </summary>
        CustomizationData IPcmoverControl.TaskChangeContainerData(int taskHandle, ItemType type, string containerPath, 
            string itemName, bool isContainer,
            bool? userSelected, string target, bool containerAllAppsOnly)
        {
            return PcmoverControlChannel.TaskChangeContainerData(taskHandle, type, containerPath, itemName,
                isContainer, userSelected, target, containerAllAppsOnly);
        }

        /// <summary>
        /// Takes the same container arguments as TaskChangeContainerData minus userSelected and
        /// target, and forwards them in the same order.
        /// </summary>
        CustomizationData IPcmoverControl.TaskRemoveRedirection(int taskHandle, ItemType type, string containerPath, 
            string itemName, bool isContainer,
            bool containerAllAppsOnly)
        {
            return PcmoverControlChannel.TaskRemoveRedirection(taskHandle, type, containerPath, itemName,
                isContainer, containerAllAppsOnly);
        }

        #endregion

        #region Task filters

        IEnumerable<ItemFilterData> IPcmoverControl.TaskGetItemFilters(int taskHandle, ItemType type)
        {
            return PcmoverControlChannel.TaskGetItemFilters(taskHandle, type);
        }

        CustomizationData IPcmoverControl.TaskChangeItemFilter(int taskHandle, ItemType type, int index,
            ItemFilterData filter)
        {
            return PcmoverControlChannel.TaskChangeItemFilter(taskHandle, type, index, filter);
        }

        /// <summary>
        /// Both indexes go to the control client without range checks; an out-of-range index is
        /// handled or rejected there.
        /// </summary>
        CustomizationData IPcmoverControl.TaskSwapItemFilters(int taskHandle, ItemType type, int index1, int index2)
        {
            return PcmoverControlChannel.TaskSwapItemFilters(taskHandle, type, index1, index2);
        }

        #endregion

        bool IPcmoverControl.TaskSetVanPassword(int taskHandle, string password)
        {
            return PcmoverControlChannel.TaskSetVanPassword(taskHandle, password);
        }

        TaskStats IPcmoverControl.TaskGetStats(int taskHandle, bool includeDriveSpace)
        {
            return PcmoverControlChannel.TaskGetStats(taskHandle, includeDriveSpace);
        }

        #endregion

        #region Task Summary Page

        IEnumerable<TransferrableCategoryDefinition> IPcmoverControl.TaskGetCategories(int taskHandle,
            CategoryParameters categoryParameters, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetCategories(taskHandle, categoryParameters, page);
        }

        TransferContainerData IPcmoverControl.TaskGetTransferContainerData(int taskHandle, ItemType type,
            CategoryDefinition category,
            string path, CountDetail countDetail, RequestedPage page)
        {
            return PcmoverControlChannel.TaskGetTransferContainerData(taskHandle, type, category, path,
                countDetail, page);
        }


        #endregion

        #region Task Transfer Action Page

        bool IPcmoverControl.TaskUploadApplicationReport(int taskHandle)
        {
            return PcmoverControlChannel.TaskUploadApplicationReport(taskHandle);
        }


        /// <summary>
        /// This parameter is named unloadTaskHandle, but like the other task handles here it is
        /// forwarded as a plain int.
        /// </summary>
        IEnumerable<string> IPcmoverControl.TaskGetRedistPackages(int unloadTaskHandle)
        {
            return PcmoverControlChannel.TaskGetRedistPackages(unloadTaskHandle);
        }

        /// <summary>
        /// The dlmgrReboot flag is forwarded as given; any reboot it leads to comes from the
        /// control client or the service, not from this class.
        /// </summary>
        FinishTransferData IPcmoverControl.TaskPerformPostTransferActions(int taskHandle, bool dlmgrReboot)
        {
            return PcmoverControlChannel.TaskPerformPostTransferActions(taskHandle, dlmgrReboot);
        }

        AuthorizationInfo IPcmoverControl.TaskGetAuthorizationInfo(int taskHandle)
        {
            return PcmoverControlChannel.TaskGetAuthorizationInfo(taskHandle);
        }

        bool IPcmoverControl.TaskPrepareAuthorization(int taskHandle, AuthorizationRequestData authRequest)
        {
            return PcmoverControlChannel.TaskPrepareAuthorization(taskHandle, authRequest);
        }

        /// <summary>
        /// Takes no task handle, unlike TaskPostAlerts below, and returns the alert data the
        /// control client gives.
        /// </summary>
        TaskAlertData IPcmoverControl.PolicyGetInteractiveAlert(TaskAlertData.AlertType alertType)
        {
            return PcmoverControlChannel.PolicyGetInteractiveAlert(alertType);
        }

        bool IPcmoverControl.TaskPostAlerts(int taskHandle, TaskAlertData.AlertType alertType,
            TaskAlertData interactiveAlert,
            string statusMessage)
        {
            return PcmoverControlChannel.TaskPostAlerts(taskHandle, alertType, interactiveAlert, statusMessage);
        }

        #endregion

        #region IPcmoverControl

        /// <summary>
        /// This alias compiles only because it returns the same control client typed as the same
        /// interface; it adds no second channel.
        /// </summary>
        private IPcmoverControl PcmoverControllerChannel => PcmoverControlChannel;

        /// <summary>
        /// This is the Pcmover-side BecomeController. IDownloadControl.BecomeController further
        /// down goes to the download client instead, even though the name and parameter are the
        /// same.
        /// </summary>
        bool IPcmoverControl.BecomeController(CallbackState controlCallbackState)
        {
            return PcmoverControllerChannel.BecomeController(controlCallbackState);
        }

        void IPcmoverControl.StopBeingController()
        {
            PcmoverControllerChannel.StopBeingController();
        }

        void IPcmoverControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            PcmoverControllerChannel.ConfigureControlCallbacks(controlCallbackState);
        }

        #endregion

        #region IPcmoverMonitor

        /// <summary>
        /// Assigning an IPcmoverControl value to an IPcmoverMonitor property is an implicit
        /// reference conversion, so IPcmoverControl must inherit IPcmoverMonitor. Monitor calls
        /// therefore reach the same control client instance.
        /// </summary>
        private IPcmoverMonitor PcmoverServiceMonitorChannel => PcmoverControlChannel;

        /// <summary>
        /// Separate from ConfigureMonitorCallbacksUnified above: this goes through the control
        /// client, whereas that method formats and runs its own script.
        /// </summary>
        void IPcmoverMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            PcmoverServiceMonitorChannel.ConfigureMonitorCallbacks(monitorCallbackState);
        }

        #endregion

        #region IPcmoverQuery

        /// <summary>
        /// As with the monitor alias, this relies on IPcmoverControl inheriting IPcmoverQuery. All
        /// query calls below share the control client created in the constructor.
        /// </summary>
        private IPcmoverQuery PcmoverQueryChannel => PcmoverControlChannel;

        /// <summary>
        /// Returns the Version from the Pcmover side; GetDownloadVersion further down asks the
        /// download client instead.
        /// </summary>
        Version IPcmoverQuery.GetPcmoverVersion()
        {
            return PcmoverQueryChannel.GetPcmoverVersion();
        }

        InitPcmoverData IPcmoverQuery.GetInitPcmoverData()
        {
            return PcmoverQueryChannel.GetInitPcmoverData();
        }

        IDictionary<string, string> IPcmoverQuery.GetAllPublicProperties()
        {
            return PcmoverQueryChannel.GetAllPublicProperties();
        }

        string IPcmoverQuery.GetPublicProperty(string key)
        {
            return PcmoverQueryChannel.GetPublicProperty(key);
        }

        PcmoverStatusInfo IPcmoverQuery.GetPcmoverStatus()
        {
            return PcmoverQueryChannel.GetPcmoverStatus();
        }

        IEnumerable<ActivityInfo> IPcmoverQuery.GetAllActivityInfo()
        {
            return PcmoverQueryChannel.GetAllActivityInfo();
        }

        ActivityInfo IPcmoverQuery.GetActivityInfo(int activityHandle)
        {
            return PcmoverQueryChannel.GetActivityInfo(activityHandle);
        }

        ProgressInfo IPcmoverQuery.GetActivityProgressInfo(int activityHandle)
        {
            return PcmoverQueryChannel.GetActivityProgressInfo(activityHandle);
        }

        int IPcmoverQuery.GetActivityTaskHandle(int taskActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTaskHandle(taskActivityHandle);
        }

        int IPcmoverQuery.GetActivityMachineHandle(int machineActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityMachineHandle(machineActivityHandle);
        }

        int IPcmoverQuery.GetActivityTransferMethodHandle(int transferMethodActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTransferMethodHandle(transferMethodActivityHandle);
        }

        IEnumerable<int> IPcmoverQuery.GetActivityTransferMethodHandles(int transferMethodsActivityHandle)
        {
            return PcmoverQueryChannel.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
        }

        AppInventoryStatus IPcmoverQuery.GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            return PcmoverQueryChannel.GetAppInventoryActivityStatus(appInventoryActivityHandle);
        }

        TransferActivityParameters IPcmoverQuery.GetTransferActivityParameters(int transferActivityHandle)
        {
            return PcmoverQueryChannel.GetTransferActivityParameters(transferActivityHandle);
        }

        ExpandSnapshotActivityParameters IPcmoverQuery.GetExpandSnapshotActivityParameters(
            int expandSnapshotActivityHandle)
        {
            return PcmoverQueryChannel.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
        }

        IEnumerable<ReportData> IPcmoverQuery.GetGenerateReportsActivityData(int generateReportsActivityHandle)
        {
            return PcmoverQueryChannel.GetGenerateReportsActivityData(generateReportsActivityHandle);
        }

        TransferSpeeds IPcmoverQuery.GetTransferSpeeds(int transferActivityHandle)
        {
            return PcmoverQueryChannel.GetTransferSpeeds(transferActivityHandle);
        }

        IEnumerable<MachineData> IPcmoverQuery.GetAllMachineData()
        {
            return PcmoverQueryChannel.GetAllMachineData();
        }

        MachineData IPcmoverQuery.GetThisMachine()
        {
            return PcmoverQueryChannel.GetThisMachine();
        }

        MachineData IPcmoverQuery.GetMachineData(int machineHandle)
        {
            return PcmoverQueryChannel.GetMachineData(machineHandle);
        }

        AppInventoryAmount? IPcmoverQuery.GetMachineAppInventoryAmount(int machineHandle)
        {
            return PcmoverQueryChannel.GetMachineAppInventoryAmount(machineHandle);
        }

        IEnumerable<UserDetail> IPcmoverQuery.GetMachineUsers(int machineHandle)
        {
            return PcmoverQueryChannel.GetMachineUsers(machineHandle);
        }

        IEnumerable<PcmTaskData> IPcmoverQuery.GetAllTaskData()
        {
            return PcmoverQueryChannel.GetAllTaskData();
        }

        PcmTaskData IPcmoverQuery.GetTaskData(int taskHandle)
        {
            return PcmoverQueryChannel.GetTaskData(taskHandle);
        }

        TransferProcessResult IPcmoverQuery.GetTaskTransferResult(int taskHandle)
        {
            return PcmoverQueryChannel.GetTaskTransferResult(taskHandle);
        }

        TaskSummaryData IPcmoverQuery.GetTaskSummaryData(int taskHandle, bool regularUsersOnly)
        {
            return PcmoverQueryChannel.GetTaskSummaryData(taskHandle, regularUsersOnly);
        }

        IEnumerable<TransferMethodData> IPcmoverQuery.GetAllTransferMethodData()
        {
            return PcmoverQueryChannel.GetAllTransferMethodData();
        }

        TransferMethodData IPcmoverQuery.GetTransferMethodData(int transferMethodHandle)
        {
            return PcmoverQueryChannel.GetTransferMethodData(transferMethodHandle);
        }

        NetworkTransferMethodInfo IPcmoverQuery.GetNetworkTransferMethodInfo(int networkTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
        }

        ImageMapData IPcmoverQuery.GetImageTransferMethodInfo(int imageTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetImageTransferMethodInfo(imageTransferMethodHandle);
        }

        WinUpgradeTransferMethodInfo IPcmoverQuery.GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
        }

        FileTransferMethodInfo IPcmoverQuery.GetFileTransferMethodInfo(int fileTransferMethodHandle)
        {
            return PcmoverQueryChannel.GetFileTransferMethodInfo(fileTransferMethodHandle);
        }

        NetworkStatsData IPcmoverQuery.GetNetworkStats()
        {
            return PcmoverQueryChannel.GetNetworkStats();
        }

        /// <summary>
        /// Although the name refers to the download manager, this goes through the Pcmover query
        /// path, not through DownloadControlChannel.
        /// </summary>
        string IPcmoverQuery.GetDownloadManagerEndpointAddress(ServiceType serviceType)
        {
            return PcmoverQueryChannel.GetDownloadManagerEndpointAddress(serviceType);
        }

        #endregion

        #endregion

        #region IDownloadControl/IDownloadMonitor/IDownloadQuery

        /// <summary>
        /// Assigned only in the constructor. Every download control, monitor and query call below
        /// reaches this one client through the alias properties.
        /// </summary>
        private IDownloadControl DownloadControlChannel { get; }

        void IDownloadControl.PerformPendingReboot()
        {
            DownloadControlChannel.PerformPendingReboot();
        }

        /// <summary>
        /// The ObservableCollection is returned as the download client produced it; this class
        /// attaches no change handlers to it.
        /// </summary>
        ObservableCollection<DownloadPackage> IDownloadControl.GetDownloadPackages()
        {
            return DownloadControlChannel.GetDownloadPackages();
        }

        void IDownloadControl.CancelPackage(string Id)
        {
            DownloadControlChannel.CancelPackage(Id);
        }

        void IDownloadControl.ProcessAll()
        {
            DownloadControlChannel.ProcessAll();
        }

        void IDownloadControl.SetDataFile(string DataFile)
        {
            DownloadControlChannel.SetDataFile(DataFile);
        }

        /// <summary>
        /// The three strings and the Remove flag are forwarded unchanged; whether Value is ignored
        /// when Remove is true is decided by the download client.
        /// </summary>
        void IDownloadControl.UpdateRunKey(string ValueName, string Value, bool Remove)
        {
            DownloadControlChannel.UpdateRunKey(ValueName, Value, Remove);
        }

        /// <summary>
        /// Only a second name for DownloadControlChannel with the same type; it separates the
        /// controller calls without creating another client.
        /// </summary>
        private IDownloadControl DownloadServiceControllerChannel => DownloadControlChannel;

        /// <summary>
        /// The download-side counterpart of IPcmoverControl.BecomeController; each is routed to its
        /// own client, so becoming controller on one side does not call the other.
        /// </summary>
        bool IDownloadControl.BecomeController(CallbackState controlCallbackState)
        {
            return DownloadServiceControllerChannel.BecomeController(controlCallbackState);
        }

        void IDownloadControl.StopBeingController()
        {
            DownloadServiceControllerChannel.StopBeingController();
        }

        void IDownloadControl.ConfigureControlCallbacks(CallbackState controlCallbackState)
        {
            DownloadServiceControllerChannel.ConfigureControlCallbacks(controlCallbackState);
        }

        /// <summary>
        /// Compiles only because IDownloadControl inherits IDownloadMonitor, so monitor calls share
        /// the download control client.
        /// </summary>
        private IDownloadMonitor DownloadServiceMonitorChannel => DownloadControlChannel;

        void IDownloadMonitor.ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            DownloadServiceMonitorChannel.ConfigureMonitorCallbacks(monitorCallbackState);
        }

        /// <summary>
        /// Likewise relies on IDownloadControl inheriting IDownloadQuery; the version and status
        /// queries below go to that same client.
        /// </summary>
        private IDownloadQuery DownloadQueryChannel => DownloadControlChannel;

        Version IDownloadQuery.GetDownloadVersion()
        {
            return DownloadQueryChannel.GetDownloadVersion();
        }

        DownloadStatusInfo IDownloadQuery.GetDownloadStatus()
        {
            return DownloadQueryChannel.GetDownloadStatus();
        }

        #endregion

        #region IPcmoverLoad

        /// <summary>
        /// Declared as the loader base interface, so only the four loader members below can be
        /// reached through it.
        /// </summary>
        private IPcmoverLoaderBase PcmoverLoadChannel { get; }
        
        /// <summary>
        /// The flags value is forwarded as given; if the enum is used as flags, combined values
        /// pass through unchanged.
        /// </summary>
        LoaderInfo IPcmoverLoaderBase.GetLoaderInfo(LoaderInfoFlags flags)
        {
            return PcmoverLoadChannel.GetLoaderInfo(flags);
        }

        /// <summary>
        /// Takes the non-generic IDictionary, which is why System.Collections is imported next to
        /// the generic namespace; the dictionary is passed by reference, not copied here.
        /// </summary>
        LoadResult IPcmoverLoaderBase.Load(IDictionary environment)
        {
            return PcmoverLoadChannel.Load(environment);
        }

        /// <summary>
        /// Returns the loader client's LoadResult; nothing here checks whether Load was called
        /// first.
        /// </summary>
        LoadResult IPcmoverLoaderBase.Unload()
        {
            return PcmoverLoadChannel.Unload();
        }

        /// <summary>
        /// Forwards to the loader client and returns its bool result; no state in this class
        /// changes afterwards.
        /// </summary>
        bool IPcmoverLoaderBase.UninstallLoader()
        {
            return PcmoverLoadChannel.UninstallLoader();
        }

        #endregion
    }
}
