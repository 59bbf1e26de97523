using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;

namespace TransferManager.MockServices
{
    /// <summary>
    /// An engine activity: created Ready, started once, then it reports progress until it
    /// succeeds or is stopped.
    /// </summary>
    public abstract class ServiceActivity
    {
        private CancellationTokenSource _stop;

        protected ServiceActivity(MockPcmoverService service, ActivityType type)
        {
            Service = service;
            Info = new ActivityInfo { Type = type, State = ActivityState.Ready };
        }

        protected MockPcmoverService Service { get; }

        public ActivityInfo Info { get; }

        public ProgressInfo Progress { get; private set; }

        public void Start()
        {
            // Until the first Start, _stop is null, so Stop before Start does nothing.
            _stop = new CancellationTokenSource();
            Info.State = ActivityState.Active;
            Info.StartTimeUtc = DateTime.UtcNow;
            Service.NotifyActivityChanged(this, MonitorChangeType.Changed);
            // The token is taken here so the run uses this start's token.
            var token = _stop.Token;
            // Start returns at once; Prepare and the work run on the thread pool, so a Prepare
            // that waits for the controller never blocks the caller.
            Task.Run(() => Run(token));
        }

        /// <summary>
        /// Stops an active activity, which then ends as failed.
        /// </summary>
        public void Stop()
        {
            _stop?.Cancel();
        }

        /// <summary>
        /// Runs before the work; false ends the activity as failed.
        /// </summary>
        protected virtual bool Prepare() => true;

        private async Task Run(CancellationToken token)
        {
            try
            {
                if (!Prepare())
                {
                    // A failed Prepare ends the activity without any progress report.
                    End(ActivityState.Failure);
                    return;
                }

                // Five steps, 0, 25, 50, 75 and 100 percent, with BytesProcessed 0 to 100000,
                // about 100 ms apart: roughly half a second in all.
                for (var percentage = 0; percentage <= 100; percentage += 25)
                {
                    token.ThrowIfCancellationRequested();
                    Progress = new ProgressInfo
                    {
                        TimeStampUtc = DateTime.UtcNow,
                        Task = Info.Type.ToString(),
                        Percentage = percentage,
                        BytesProcessed = percentage * 1000L
                    };
                    Service.CallMonitorCallbacks(cb => cb.ActivityProgress(Info, Progress), true);
                    // The delay takes the token, so Stop also ends a wait; its
                    // TaskCanceledException is an OperationCanceledException and is caught below.
                    await Task.Delay(100, token);
                }

                End(ActivityState.Success);
            }
            catch (OperationCanceledException)
            {
                End(ActivityState.Failure);
            }
        }

        private void End(ActivityState state)
        {
            // Info is changed in place, and every holder of it sees the change.
            Info.State = state;
            Info.EndTimeUtc = DateTime.UtcNow;
            Service.NotifyActivityChanged(this, MonitorChangeType.Changed);
        }
    }

    public class AppInventoryServiceActivity : ServiceActivity
    {
        public AppInventoryServiceActivity(MockPcmoverService service, ServiceMachine machine, AppInventoryAmount amount)
            : base(service, ActivityType.AppInventory)
        {
            ActivityServiceMachine = machine;
            AmountToDo = amount;
        }

        public ServiceMachine ActivityServiceMachine { get; }

        public AppInventoryAmount AmountToDo { get; set; }
    }

    /// <summary>
    /// Base of the activities that work over transfer methods.
    /// </summary>
    public abstract class TransferMethodsServiceActivity : ServiceActivity
    {
        protected TransferMethodsServiceActivity(MockPcmoverService service, ActivityType type,
            IEnumerable<ServiceTransferMethodData> transferMethods, ServiceTask task = null)
            : base(service, type)
        {
            // Copied, so later changes to the caller's list do not reach the activity.
            TransferMethods = transferMethods.ToList();
            Task = task;
        }

        public List<ServiceTransferMethodData> TransferMethods { get; }

        public ServiceTask Task { get; }
    }

    public class DiscoveryServiceActivity : TransferMethodsServiceActivity
    {
        public DiscoveryServiceActivity(MockPcmoverService service, List<ServiceTransferMethodData> transferMethods,
            int timeout, string discoveryId)
            : base(service, ActivityType.Discovery, transferMethods)
        {
            Timeout = timeout;
            DiscoveryId = discoveryId;
        }

        public int Timeout { get; }

        public string DiscoveryId { get; }
    }

    public class ListenServiceActivity : TransferMethodsServiceActivity
    {
        public ListenServiceActivity(MockPcmoverService service, List<ServiceTransferMethodData> transferMethods)
            : base(service, ActivityType.Listen, transferMethods)
        {
        }
    }

    public class GetSnapshotServiceActivity : TransferMethodsServiceActivity
    {
        public GetSnapshotServiceActivity(MockPcmoverService service, ServiceTransferMethodData transferMethod)
            : base(service, ActivityType.GetSnapshot, new[] { transferMethod })
        {
        }

        /// <summary>
        /// The snapshot is taken once the controller answers OK (1) to its message box; Cancel (2)
        /// ends the activity. The computer of the snapshot becomes one of the engine's machines.
        /// </summary>
        protected override bool Prepare()
        {
            // The default reply is 1, so with no controller, or no answer within ten minutes, the
            // snapshot goes ahead.
            if (Service.AskController(reply => cb => cb.UiMessageBox(reply, "Start PCmover on the other computer, then choose OK.", 1, 0, 1), 1) != 1)
                return false;
            // Named after the transfer method's handle, for example "Snapshot3" for handle 3.
            var machine = new ServiceMachine($"Snapshot{TransferMethods[0].Handle}");
            machine.Handle = Service.Machines.Add(machine);
            return true;
        }
    }

    public class BuildChangeListsServiceActivity : TransferMethodsServiceActivity
    {
        public BuildChangeListsServiceActivity(MockPcmoverService service, ServiceTask task)
            : base(service, ActivityType.BuildChangeLists, new ServiceTransferMethodData[0], task)
        {
        }
    }

    public class TransferServiceActivity : TransferMethodsServiceActivity
    {
        public TransferServiceActivity(MockPcmoverService service, ServiceTransferMethodData transferMethod,
            ServiceTask task, bool allowUndo)
            : base(service, ActivityType.Transfer, new[] { transferMethod }, task)
        {
            Parameters = new TransferActivityParameters
            {
                TransferMethodHandle = transferMethod.Handle,
                FillTaskHandle = task?.Handle ?? 0,
                AllowUndo = allowUndo
            };
        }

        public TransferActivityParameters Parameters { get; }
    }

    public class ExpandSnapshotServiceActivity : ServiceActivity
    {
        public ExpandSnapshotServiceActivity(MockPcmoverService service, ItemType itemType, bool regularUsersOnly,
            bool expandGlobalCategories, ServiceMachine machine)
            : base(service, ActivityType.ExpandSnapshot)
        {
            Parameters = new ExpandSnapshotActivityParameters
            {
                MachineHandle = machine.Handle,
                ItemType = itemType,
                RegularUsersOnly = regularUsersOnly,
                ExpandGlobalCategories = expandGlobalCategories
            };
        }

        public ExpandSnapshotActivityParameters Parameters { get; }
    }
}
