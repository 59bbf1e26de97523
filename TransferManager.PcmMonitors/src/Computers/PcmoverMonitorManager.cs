/*
 * Shared base for the two PCmover monitor managers, which differ in how they obtain the monitor
 * interface. After a connection is made, InitializeProperties clears the monitor's data and
 * replays the service's current status, activities, machines, tasks, transfer methods and public
 * properties as events on the aggregator, then asks for an initial analysis; later update passes
 * only refresh the status.
 */
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using TransferManager.Infrastructure;
using PcmServiceEvents = TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
    internal abstract class PcmoverMonitorManager : ServiceMonitorManager
    {
        public abstract IPcmoverMonitor MonitorInterface
        {
            get;
        }

        /// <summary>
        /// The monitor connection stays open after initialization instead of being closed by
        /// Update, so the callbacks enabled here keep running.
        /// </summary>
        protected override bool KeepConnectionOpen => true;

        public PcmoverMonitorManager(PcmMonitor mon) : base(mon)
        {
        }

        /// <summary>
        /// ClearMonitorData is published even when no interface is available, so old data is
        /// dropped either way. Callbacks are switched on before the snapshot is read, each snapshot
        /// item is published as an Added change, and any collection that comes back null is
        /// skipped.
        /// </summary>
        protected override void InitializeProperties()
        {
            PcmServiceEventAggregator.GetEvent<PcmMonitor.ClearMonitorData>().Publish();
            var monitorInterface = MonitorInterface;
            if (monitorInterface != null)
            {
                TraceInformation("Initializing properties");
                // This monitor flag is cleared before the snapshot is replayed; the one
                // PerformAnalysisEvent at the end then requests the analysis.
                _mon._analyzeAfterChange = false;
                monitorInterface.ConfigureMonitorCallbacks(CallbackState.All);
                PcmServiceEventAggregator.GetEvent<PcmServiceEvents.PcmoverMonitorUpdateStatusInfo>().Publish(monitorInterface.GetPcmoverStatus());
                var activityInfoos = monitorInterface.GetAllActivityInfo();
                if (activityInfoos != null)
                {
                    foreach (var activityInfo in activityInfoos)
                    {
                        PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorActivityChanged>()
                            .Publish(new PcmServiceEvents.DataChangeInfo<ActivityInfo>(activityInfo, MonitorChangeType.Added));
                    }
                }
                var machines = monitorInterface.GetAllMachineData();
                if (machines != null)
                {
                    foreach (var machine in machines)
                    {
                        PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorMachineChanged>()
                            .Publish(new PcmServiceEvents.DataChangeInfo<MachineData>(machine, MonitorChangeType.Added));
                    }
                }
                var tasks = monitorInterface.GetAllTaskData();
                if (tasks != null)
                {
                    foreach (var pcmTask in tasks)
                    {
                        PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorTaskChanged>()
                            .Publish(new PcmServiceEvents.DataChangeInfo<PcmTaskData>(pcmTask, MonitorChangeType.Added));
                    }
                }
                var transferMethods = monitorInterface.GetAllTransferMethodData();
                if (transferMethods != null)
                {
                    foreach (var transferMethod in transferMethods)
                    {
                        PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorTransferMethodChanged>()
                            .Publish(new PcmServiceEvents.DataChangeInfo<TransferMethodData>(transferMethod, MonitorChangeType.Added));
                    }
                }
                var properties = monitorInterface.GetAllPublicProperties();
                if (properties != null)
                {
                    foreach (var prop in properties)
                    {
                        PcmServiceEventAggregator.GetEvent<PcmServiceEvents.MonitorPublicPropertyChanged>()
                            .Publish(prop);
                    }
                }
                TraceInformation("Do initial analysis");
                PcmServiceEventAggregator.GetEvent<PcmMonitor.PerformAnalysisEvent>()
                    .Publish();
            }
        }

        /// <summary>
        /// With no interface the status is null, and that null is still published.
        /// </summary>
        protected override void RefreshStatus()
        {
            var status = MonitorInterface?.GetPcmoverStatus();
            PcmServiceEventAggregator.GetEvent<PcmServiceEvents.PcmoverMonitorUpdateStatusInfo>().Publish(status);
        }

        /// <summary>
        /// Only the PCmover part of the monitor state is written; the unified manager writes its
        /// own field.
        /// </summary>
        protected override void SetMonitorState()
        {
            _mon.MonitorState.PcmoverConnectionState = HasConnection ? PcmMonitorState.ConnectionState.Connected : PcmMonitorState.ConnectionState.Disconnected;
        }
    }
}
