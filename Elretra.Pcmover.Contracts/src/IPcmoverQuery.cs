using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Reads the engine's state: its activities, machines, tasks and transfer methods.
    /// </summary>
    [ServiceContract(Namespace = ContractConstants.Namespace)]
    public interface IPcmoverQuery
    {
        /// <summary>
        /// All handles here are plain ints, one number space per kind. The compiler will not stop a
        /// machine handle being passed where an activity handle is expected, so the parameter names
        /// are the only guide.
        /// </summary>
        [OperationContract] ActivityInfo GetActivityInfo(int activityHandle);
        /// <summary>
        /// Takes an activity's handle and returns a machine's handle, which is a different kind of
        /// handle from the one passed in.
        /// </summary>
        [OperationContract] int GetActivityMachineHandle(int machineActivityHandle);
        [OperationContract] ProgressInfo GetActivityProgressInfo(int activityHandle);
        [OperationContract] int GetActivityTaskHandle(int taskActivityHandle);
        [OperationContract] int GetActivityTransferMethodHandle(int transferMethodActivityHandle);
        /// <summary>
        /// Returns several transfer method handles for one activity, unlike
        /// GetActivityTransferMethodHandle, which returns a single handle.
        /// </summary>
        [OperationContract] IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle);
        [OperationContract] IEnumerable<ActivityInfo> GetAllActivityInfo();
        [OperationContract] IEnumerable<MachineData> GetAllMachineData();
        [OperationContract] IDictionary<string, string> GetAllPublicProperties();
        [OperationContract] IEnumerable<PcmTaskData> GetAllTaskData();
        [OperationContract] IEnumerable<TransferMethodData> GetAllTransferMethodData();
        /// <summary>
        /// These operations are request-reply, unlike the one-way callbacks. The caller blocks
        /// until the engine answers or the binding's timeout expires.
        /// </summary>
        [OperationContract] AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle);
        [OperationContract] string GetDownloadManagerEndpointAddress(ServiceType serviceType);
        [OperationContract] ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle);
        [OperationContract] FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle);
        [OperationContract] IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle);
        [OperationContract] ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle);
        [OperationContract] InitPcmoverData GetInitPcmoverData();
        /// <summary>
        /// The result is nullable, so a caller must handle the case where it has no value.
        /// </summary>
        [OperationContract] AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle);
        [OperationContract] MachineData GetMachineData(int machineHandle);
        [OperationContract] IEnumerable<UserDetail> GetMachineUsers(int machineHandle);
        [OperationContract] NetworkStatsData GetNetworkStats();
        [OperationContract] NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle);
        [OperationContract] string GetPublicProperty(string key);
        [OperationContract] PcmoverStatusInfo GetPcmoverStatus();
        [OperationContract] Version GetPcmoverVersion();
        [OperationContract] PcmTaskData GetTaskData(int taskHandle);
        /// <summary>
        /// regularUsersOnly is passed to the engine unchanged.
        /// </summary>
        [OperationContract] TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly);
        [OperationContract] TransferProcessResult GetTaskTransferResult(int taskHandle);
        [OperationContract] MachineData GetThisMachine();
        [OperationContract] TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle);
        [OperationContract] TransferMethodData GetTransferMethodData(int transferMethodHandle);
        [OperationContract] TransferSpeeds GetTransferSpeeds(int transferActivityHandle);
        [OperationContract] WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle);
    }
}
