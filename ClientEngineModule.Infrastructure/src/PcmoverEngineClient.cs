using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Edition;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using ClientEngineModule.Infrastructure.Properties;
using PCmover.Infrastructure;
using Prism.Events;
using Unity;

namespace ClientEngineModule.Infrastructure
{
    /// <summary>
    /// The live engine over the engine's control contract, whatever carries it; the module's engine
    /// opens the channel.
    /// </summary>
    public abstract class PcmoverEngineClient<ControlClient> : PcmoverEngineLive<ControlClient>, IPCmoverEngine
        where ControlClient : IPcmoverControl, ICommunicationObject
    {
        /// <summary>
        /// This is how often the monitor thread checks the channel, so a closed or faulted channel
        /// is noticed within about 2 seconds.
        /// </summary>
        private static readonly TimeSpan MonitorInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// One page with no count limit, so each Task* query below returns every item in one call.
        /// </summary>
        private static RequestedPage AllItems => new RequestedPage { MaxCount = int.MaxValue };

        protected PcmoverEngineClient(IUnityContainer container, IEventAggregator eventAggregator, IEngineParameters engineParameters,
            IClientEngineCallback callback, LlTraceSource ts) : base(container, eventAggregator, engineParameters, callback, ts)
        {
        }

        public override string DefaultCertificateName => GetDefaultCertificateName();

        /// <summary>
        /// The inventory is complete only once a successful run has recorded at least the Complete
        /// amount.
        /// </summary>
        public override bool IsThisMachineAppInventoryComplete => AppInventoryAmountAtLeast(AppInventoryAmount.Complete, ThisAppInvStatus.Completed);

        public override NetworkStatsData NetworkStats => ControlInterface.GetNetworkStats();

        /// <summary>
        /// Runs this machine's inventory to the amount required; nothing runs before the engine is
        /// connected or while the amount is not known.
        /// </summary>
        public override void RunThisMachineAppInventory()
        {
            var amount = ThisMachineAppInventoryRequirement;
            // Nothing runs without a channel, without this machine's data, or while the
            // requirement is below Set.
            if (!HasControlInterface || ThisMachine == null || !AppInventoryAmountAtLeast(AppInventoryAmount.Set, amount))
                return;
            var client = new ActivityClient(this);
            client.AfterDeletedCallback += info =>
            {
                // The amount is recorded only for a successful run; any other end leaves the
                // earlier amount as it was.
                if (info.State == ActivityState.Success)
                    ThisAppInvStatus.Completed = amount;
            };
            client.Start(ControlInterface.CreateAppInventoryActivity(ThisMachine.Handle, amount));
        }

        protected override void CreatePcmoverControlCallback() => PcmoverControlCallback = new PcmoverEngineCallback<ControlClient>(this);

        /// <summary>
        /// Becomes the engine's controller and initializes it, or goes on with the engine's transfer
        /// (and its fill task) where the engine is past initializing.
        /// </summary>
        protected override async Task<bool> DoInitializeAsync()
        {
            // This client must be the controller before anything else. Otherwise another session
            // holds the engine and initialization stops here.
            if (!ControlInterface.BecomeController(CallbackState.All))
            {
                _initErrorMessage = string.Format(Resources.ERROR_NotController, HostName);
                return false;
            }
            // The source is created before InitPcmoverApp is sent, so a state reported during that
            // call is not missed. Its continuations run off the thread that completes it.
            _initComplete = new TaskCompletionSource<PcmoverState>(TaskCreationOptions.RunContinuationsAsynchronously);
            var state = ControlInterface.GetPcmoverStatus().State;
            // An engine past initializing is resumed as it is and is not initialized again.
            IsResuming = !state.CanInitialize();
            if (!IsResuming)
            {
                ControlInterface.InitPcmoverApp(new InitPcmoverData { Edition = PcmEditionInfo.CurrentInfo.EditionId.Edition });
                state = await _initComplete.Task;
            }
            // After initializing and on resume alike, only Ready or Running go on.
            if (state != PcmoverState.Ready && state != PcmoverState.Running)
            {
                _initErrorMessage = string.Format(Resources.ERROR_NotInitialized, HostName, state);
                return false;
            }
            ServiceData = GetPcmoverServiceData();
            ThisMachine = ServiceData.ThisMachine;
            Policy = ControlInterface.GetPolicyData();
            // The handle is 0 when the engine has no fill task.
            _fillTaskHandle = ServiceData.Tasks.FirstOrDefault(t => t.TaskType == PcmTaskType.Fill)?.Handle ?? 0;
            // The monitor starts last, once the engine's state has been loaded.
            RunConnectionMonitor();
            return true;
        }

        protected virtual void CloseConnection()
        {
            StopConnectionMonitor();
            // Abort does not wait on the channel, which may already be faulted; Close would wait.
            PcmoverControlProxy?.Abort();
            PcmoverControlProxy = default(ControlClient);
        }

        protected override async Task DisconnectServiceAsync(string message = null)
        {
            CloseConnection();
            // The message is shown only after the channel is gone.
            if (message != null)
                await DisplayMessageAsync(message);
        }

        /// <summary>
        /// Leaving the channel ends this client's control of the engine.
        /// </summary>
        public override void DisconnectFromPcmoverService()
        {
            CloseConnection();
            ResetState();
        }

        public override Task ShutdownPcmoverAppAsync(bool terminateService)
        {
            IsShuttingDown = true;
            return Task.Run(() => ControlInterface.ShutdownPcmoverApp(terminateService));
        }

        protected override void ConnectionMonitorThread()
        {
            // The loop keeps the event it started with.
            var stop = _stopMonitorEvent;
            // The loop ends when the event is set, when _monitorConnection is cleared, or after
            // one report of a channel that is no longer open.
            while (!stop.WaitOne(MonitorInterval) && _monitorConnection)
            {
                if (ControlProxyState != CommunicationState.Opened)
                {
                    OnCommunicationException(new CommunicationException($"{HostName}: {ControlProxyState}"));
                    return;
                }
            }
        }

        /// <summary>
        /// Expands the snapshot of the fill task's old computer and waits until the engine is done.
        /// </summary>
        protected override async Task ExpandSnapshotAsync()
        {
            var done = new TaskCompletionSource<ActivityInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            var client = new ActivityClient(this);
            client.AfterDeletedCallback += info => done.TrySetResult(info);
            client.Start(ControlInterface.CreateExpandSnapshotActivity(new ExpandSnapshotActivityParameters
            {
                MachineHandle = GetTaskData(_fillTaskHandle).SourceMachineHandle,
                ItemType = ItemType.Data
            }));
            // A handle of 0 means no activity was created, so no deletion would ever come. The ||
            // checks the handle first, so an await that would never finish is never reached.
            if (client.Handle == 0 || (await done.Task).State != ActivityState.Success)
                throw new Exception("Error expanding the snapshot");
        }

        public override Task RetrieveApplicationListAsync()
        {
            var applications = ControlInterface.TaskGetApplications(CustomizeTaskHandle, new GetApplicationsParameters(), AllItems);
            // A null list from the engine becomes an empty list.
            _applicationList = (applications ?? Enumerable.Empty<ApplicationData>()).Select(a => new ApplicationInfo { Data = a }).ToList();
            return Task.CompletedTask;
        }

        public override bool RetrieveDiskData()
        {
            _diskCategoryManager.Categories = ControlInterface.TaskGetCategories(CustomizeTaskHandle, new CategoryParameters(), AllItems);
            // The folder list is built only when categories came back.
            return _diskCategoryManager.Categories != null && CreateFolderList(this);
        }

        public override void RetrieveDrives() => Drives = ControlInterface.TaskGetDriveData(CustomizeTaskHandle);

        public override void RetrieveFileFilters() =>
            FileFilters = (ControlInterface.TaskGetItemFilters(CustomizeTaskHandle, ItemType.Data) ?? Enumerable.Empty<ItemFilterData>())
                .Select(f => new FileFilter { Data = f }).ToList();

        public override void RetrieveMigrationItems() => MigrationItems = ControlInterface.TaskGetMigrationItems(CustomizeTaskHandle).GetValueOrDefault();

        /// <summary>
        /// The engine marks no application as dangerous in what it reports, so none is deselected.
        /// </summary>
        protected override Task FindDangerousApplicationsAsync(CancellationToken ct) => Task.CompletedTask;

        public override UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly) =>
            ControlInterface.TaskGetUserMappings(taskHandle, regularUsersOnly);
    }
}
