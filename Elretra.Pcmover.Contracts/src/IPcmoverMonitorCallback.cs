using System.ServiceModel;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Notifications the engine pushes to a connected client. Every operation is one-way, so the
    /// engine never waits for the handler, and nothing the handler returns or throws reaches the
    /// engine.
    /// </summary>
    public interface IPcmoverMonitorCallback
    {
        [OperationContract(IsOneWay = true)] void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change);
        [OperationContract(IsOneWay = true)] void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo);
        [OperationContract(IsOneWay = true)] void MachineChanged(MachineData machineData, MonitorChangeType change);
        [OperationContract(IsOneWay = true)] void PcmoverStatusChanged(PcmoverStatusInfo statusInfo);
        [OperationContract(IsOneWay = true)] void PublicPropertyChanged(string key, string value);
        [OperationContract(IsOneWay = true)] void TaskChanged(PcmTaskData taskData, MonitorChangeType change);
        [OperationContract(IsOneWay = true)] void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change);
    }
}
