using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Passes what an engine reports to its monitors on as events of the given aggregator.
    /// </summary>
    public class PcmoverMonitorCallback : IPcmoverMonitorCallback
    {
        protected IEventAggregator EventAggregator { get; }

        protected LlTraceSource Ts { get; }

        public PcmoverMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            EventAggregator = eventAggregator;
            Ts = ts;
        }

        public void ActivityChanged(ActivityInfo activityInfo, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorActivityChanged>().Publish(new DataChangeInfo<ActivityInfo>(activityInfo, change));

        public void ActivityProgress(ActivityInfo activityInfo, ProgressInfo progressInfo) =>
            EventAggregator.GetEvent<MonitorProgress>().Publish(new ActivityProgressInfo(activityInfo, progressInfo));

        public void MachineChanged(MachineData machineData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorMachineChanged>().Publish(new DataChangeInfo<MachineData>(machineData, change));

        public void PcmoverStatusChanged(PcmoverStatusInfo statusInfo) =>
            EventAggregator.GetEvent<PcmoverMonitorUpdateStatusInfo>().Publish(statusInfo);

        public void PublicPropertyChanged(string key, string value) =>
            EventAggregator.GetEvent<MonitorPublicPropertyChanged>().Publish(new KeyValuePair<string, string>(key, value));

        public void TaskChanged(PcmTaskData taskData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorTaskChanged>().Publish(new DataChangeInfo<PcmTaskData>(taskData, change));

        public void TransferMethodChanged(TransferMethodData transferMethodData, MonitorChangeType change) =>
            EventAggregator.GetEvent<MonitorTransferMethodChanged>().Publish(new DataChangeInfo<TransferMethodData>(transferMethodData, change));
    }

    /// <summary>
    /// Passes the download service's status on as an event of the given aggregator.
    /// </summary>
    public class DownloadMonitorCallback : IDownloadMonitorCallback
    {
        private readonly IEventAggregator _eventAggregator;

        public DownloadMonitorCallback(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
        }

        public void DownloadStatusChanged(DownloadStatusInfo statusInfo) =>
            _eventAggregator.GetEvent<DownloadMonitorUpdateStatusInfo>().Publish(statusInfo);
    }
}
