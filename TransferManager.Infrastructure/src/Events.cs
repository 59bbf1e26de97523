using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Prism.Events;

namespace TransferManager.Infrastructure.DiscoveryEvents
{
    public class EndpointFound : PubSubEvent<PcmoverEndpointAddress>
    {
    }

    public class EndpointLost : PubSubEvent<PcmoverEndpointAddress>
    {
    }

    public class EndpointRefreshed : PubSubEvent<PcmoverEndpointAddress>
    {
    }

    /// <summary>
    /// A discovery pass begins.
    /// </summary>
    public class StartDiscovery : PubSubEvent
    {
    }

    /// <summary>
    /// The user removed the computer of this host name.
    /// </summary>
    public class RemoveComputerRequest : PubSubEvent<string>
    {
    }
}

namespace TransferManager.Infrastructure.PcmServiceEvents
{
    /// <summary>
    /// An item of a computer's engine that was created, changed or deleted.
    /// </summary>
    public class DataChangeInfo<T>
    {
        public DataChangeInfo(T data, MonitorChangeType change)
        {
            Data = data;
            Change = change;
        }

        public T Data { get; }

        public MonitorChangeType Change { get; }
    }

    public class PcmoverMonitorUpdateStatusInfo : PubSubEvent<PcmoverStatusInfo>
    {
    }

    public class MonitorActivityChanged : PubSubEvent<DataChangeInfo<ActivityInfo>>
    {
    }

    public class MonitorMachineChanged : PubSubEvent<DataChangeInfo<MachineData>>
    {
    }

    public class MonitorTaskChanged : PubSubEvent<DataChangeInfo<PcmTaskData>>
    {
    }

    public class MonitorTransferMethodChanged : PubSubEvent<DataChangeInfo<TransferMethodData>>
    {
    }

    public class MonitorPublicPropertyChanged : PubSubEvent<KeyValuePair<string, string>>
    {
    }

    /// <summary>
    /// An activity's progress as its engine reported it.
    /// </summary>
    public class ActivityProgressInfo
    {
        public ActivityProgressInfo(ActivityInfo activityInfo, ProgressInfo progressInfo)
        {
            ActivityInfo = activityInfo;
            ProgressInfo = progressInfo;
        }

        public ActivityInfo ActivityInfo { get; }

        public ProgressInfo ProgressInfo { get; }
    }

    public class MonitorProgress : PubSubEvent<ActivityProgressInfo>
    {
    }

    /// <summary>
    /// The engine's news of a computer that it discovered or that connects.
    /// </summary>
    public class ConnectableMachineStatusEvent : PubSubEvent<ConnectableMachine>
    {
    }

    public class DownloadMonitorUpdateStatusInfo : PubSubEvent<DownloadStatusInfo>
    {
    }
}
