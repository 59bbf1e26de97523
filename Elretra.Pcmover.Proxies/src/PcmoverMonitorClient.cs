using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;

namespace Elretra.Pcmover.Proxies
{
    /// <summary>
    /// Duplex client of the monitor contract or of one derived from it; the engine's notifications
    /// go to the callback object of the instance context.
    /// </summary>
    public class PcmoverMonitorClient<TChannel> : DuplexClientBase<TChannel>, IPcmoverMonitor
        where TChannel : class, IPcmoverMonitor
    {
        /// <summary>
        /// Building the channel fails if the callback object does not implement the callback
        /// contract of TChannel. The first call opens the client if it was not opened explicitly.
        /// </summary>
        public PcmoverMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each member only forwards to Channel. After the channel faults, every call throws and a
        /// new client must be built.
        /// </summary>
        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState) => Channel.ConfigureMonitorCallbacks(monitorCallbackState);
        /// <summary>
        /// Handles are plain ints, so the parameter name is the only sign of which kind of handle
        /// each member expects.
        /// </summary>
        public ActivityInfo GetActivityInfo(int activityHandle) => Channel.GetActivityInfo(activityHandle);
        public int GetActivityMachineHandle(int machineActivityHandle) => Channel.GetActivityMachineHandle(machineActivityHandle);
        public ProgressInfo GetActivityProgressInfo(int activityHandle) => Channel.GetActivityProgressInfo(activityHandle);
        public int GetActivityTaskHandle(int taskActivityHandle) => Channel.GetActivityTaskHandle(taskActivityHandle);
        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) => Channel.GetActivityTransferMethodHandle(transferMethodActivityHandle);
        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle) => Channel.GetActivityTransferMethodHandles(transferMethodsActivityHandle);
        public IEnumerable<ActivityInfo> GetAllActivityInfo() => Channel.GetAllActivityInfo();
        public IEnumerable<MachineData> GetAllMachineData() => Channel.GetAllMachineData();
        /// <summary>
        /// Returns all public properties at once; GetPublicProperty fetches a single key.
        /// </summary>
        public IDictionary<string, string> GetAllPublicProperties() => Channel.GetAllPublicProperties();
        public IEnumerable<PcmTaskData> GetAllTaskData() => Channel.GetAllTaskData();
        public IEnumerable<TransferMethodData> GetAllTransferMethodData() => Channel.GetAllTransferMethodData();
        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle) => Channel.GetAppInventoryActivityStatus(appInventoryActivityHandle);
        public string GetDownloadManagerEndpointAddress(ServiceType serviceType) => Channel.GetDownloadManagerEndpointAddress(serviceType);
        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle) => Channel.GetExpandSnapshotActivityParameters(expandSnapshotActivityHandle);
        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle) => Channel.GetFileTransferMethodInfo(fileTransferMethodHandle);
        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle) => Channel.GetGenerateReportsActivityData(generateReportsActivityHandle);
        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle) => Channel.GetImageTransferMethodInfo(imageTransferMethodHandle);
        public InitPcmoverData GetInitPcmoverData() => Channel.GetInitPcmoverData();
        /// <summary>
        /// Nullable result; a caller must handle the case where it has no value.
        /// </summary>
        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle) => Channel.GetMachineAppInventoryAmount(machineHandle);
        public MachineData GetMachineData(int machineHandle) => Channel.GetMachineData(machineHandle);
        public IEnumerable<UserDetail> GetMachineUsers(int machineHandle) => Channel.GetMachineUsers(machineHandle);
        public NetworkStatsData GetNetworkStats() => Channel.GetNetworkStats();
        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) => Channel.GetNetworkTransferMethodInfo(networkTransferMethodHandle);
        public string GetPublicProperty(string key) => Channel.GetPublicProperty(key);
        public PcmoverStatusInfo GetPcmoverStatus() => Channel.GetPcmoverStatus();
        /// <summary>
        /// Returned as a System.Version, which the serializer carries across the channel.
        /// </summary>
        public Version GetPcmoverVersion() => Channel.GetPcmoverVersion();
        public PcmTaskData GetTaskData(int taskHandle) => Channel.GetTaskData(taskHandle);
        /// <summary>
        /// regularUsersOnly is forwarded unchanged.
        /// </summary>
        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly) => Channel.GetTaskSummaryData(taskHandle, regularUsersOnly);
        public TransferProcessResult GetTaskTransferResult(int taskHandle) => Channel.GetTaskTransferResult(taskHandle);
        public MachineData GetThisMachine() => Channel.GetThisMachine();
        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) => Channel.GetTransferActivityParameters(transferActivityHandle);
        public TransferMethodData GetTransferMethodData(int transferMethodHandle) => Channel.GetTransferMethodData(transferMethodHandle);
        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle) => Channel.GetTransferSpeeds(transferActivityHandle);
        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle) => Channel.GetWinUpgradeTransferMethodInfo(winUpgradeTransferMethodHandle);
    }
}
