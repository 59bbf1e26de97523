using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.MockServices
{
    /// <summary>
    /// One session's monitor connection to the mock engine: the queries answer from the shared
    /// MockPcmoverService, and the monitor callback gets its changes once enabled.
    /// </summary>
    public class MockPcmoverMonitor : IPcmoverMonitorConnection, IPcmoverMonitor
    {
        private readonly IPcmoverMonitorCallback _monitorCallback;
        /// <summary>
        /// Each connection is its own session; the id keys its monitor callback and tells whether
        /// it holds control.
        /// </summary>
        protected readonly string _sessionId = Guid.NewGuid().ToString();

        public MockPcmoverMonitor(MockPcmoverService pcmoverService, IPcmoverMonitorCallback callback,
            EndpointAddress endpointAddress)
        {
            Service = pcmoverService;
            _monitorCallback = callback;
            EndpointAddress = endpointAddress;
            IsOpen = true;
        }

        protected MockPcmoverService Service { get; }

        protected LlTraceSource Ts => Service.Ts;

        public EndpointAddress EndpointAddress { get; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Null once the connection is closed.
        /// </summary>
        public IPcmoverQuery QueryInterface => IsOpen ? this : null;

        public IPcmoverMonitor MonitorInterface => IsOpen ? this : null;

        /// <summary>
        /// True once InitPcmoverApp ended, until the engine shuts down.
        /// </summary>
        protected bool IsPcmoverInitialized => Service.State == PcmoverState.Ready || Service.State == PcmoverState.Running;

        protected ServiceMachine GetServiceMachine(int machineHandle) => Service.Machines.Get(machineHandle);

        protected ServiceTransferMethodData GetServiceTransferMethod(int handle) => Service.TransferMethods.Get(handle);

        protected ServiceTask GetServiceTask(int handle) => Service.Tasks.Get(handle);

        public void Close() => Dispose();

        /// <summary>
        /// Ends the session: its monitor callback goes, and so does its control.
        /// </summary>
        public virtual void Dispose()
        {
            // Cleared first, so the interface properties return null while the rest of the
            // teardown runs.
            IsOpen = false;
            Service.Monitors.Configure(CallbackState.None, _sessionId, null);
            // Only the controlling session frees the controller; other sessions closing leave it
            // in place.
            if (Service.ControllerSession == _sessionId)
                Service.ClearController();
        }

        public void ConfigureMonitorCallbacks(CallbackState monitorCallbackState)
        {
            // The callback is the one given at construction, which is null for a connection made
            // by ConnectToPcmoverQueryAsync.
            Service.Monitors.Configure(monitorCallbackState, _sessionId, _monitorCallback);
        }

        #region IPcmoverQuery

        private ServiceActivity Activity(int handle) => Service.Activities.Get(handle);

        public ActivityInfo GetActivityInfo(int activityHandle) => Activity(activityHandle)?.Info;

        /// <summary>
        /// 0 for an unknown handle or an activity of any other kind.
        /// </summary>
        public int GetActivityMachineHandle(int machineActivityHandle)
        {
            switch (Activity(machineActivityHandle))
            {
                case AppInventoryServiceActivity a: return a.ActivityServiceMachine.Handle;
                case ExpandSnapshotServiceActivity e: return e.Parameters.MachineHandle;
                default: return 0;
            }
        }

        public ProgressInfo GetActivityProgressInfo(int activityHandle) => Activity(activityHandle)?.Progress;

        public int GetActivityTaskHandle(int taskActivityHandle) =>
            (Activity(taskActivityHandle) as TransferMethodsServiceActivity)?.Task?.Handle ?? 0;

        /// <summary>
        /// 0 when the handle is not a transfer-methods activity or the activity has no methods.
        /// </summary>
        public int GetActivityTransferMethodHandle(int transferMethodActivityHandle) =>
            GetActivityTransferMethodHandles(transferMethodActivityHandle)?.FirstOrDefault() ?? 0;

        /// <summary>
        /// Null, not empty, when the handle is not a transfer-methods activity.
        /// </summary>
        public IEnumerable<int> GetActivityTransferMethodHandles(int transferMethodsActivityHandle) =>
            (Activity(transferMethodsActivityHandle) as TransferMethodsServiceActivity)?.TransferMethods.Select(t => t.Handle).ToList();

        /// <summary>
        /// ToList runs the query now, so callers get the state at the time of the call.
        /// </summary>
        public IEnumerable<ActivityInfo> GetAllActivityInfo() => Service.Activities.Items.Select(a => a.Info).ToList();

        public IEnumerable<MachineData> GetAllMachineData() => Service.Machines.Items.Select(m => m.Data).ToList();

        public IDictionary<string, string> GetAllPublicProperties()
        {
            // The dictionary itself is the lock for PublicProperties; every reader and writer must
            // take it. A copy is returned so callers need no lock.
            lock (Service.PublicProperties)
                return new Dictionary<string, string>(Service.PublicProperties);
        }

        public IEnumerable<PcmTaskData> GetAllTaskData() => Service.Tasks.Items.Select(t => t.Data).ToList();

        public IEnumerable<TransferMethodData> GetAllTransferMethodData() => Service.TransferMethods.Items.Select(t => t.Data).ToList();

        public AppInventoryStatus GetAppInventoryActivityStatus(int appInventoryActivityHandle)
        {
            var activity = Activity(appInventoryActivityHandle) as AppInventoryServiceActivity;
            if (activity == null)
                return null;
            // The amount counts as completed only once the activity succeeded; before that it is
            // None.
            return new AppInventoryStatus
            {
                Completed = activity.Info.State == ActivityState.Success ? activity.AmountToDo : AppInventoryAmount.None
            };
        }

        /// <summary>
        /// The mock engine has no download manager.
        /// </summary>
        public string GetDownloadManagerEndpointAddress(ServiceType serviceType) => null;

        public ExpandSnapshotActivityParameters GetExpandSnapshotActivityParameters(int expandSnapshotActivityHandle) =>
            (Activity(expandSnapshotActivityHandle) as ExpandSnapshotServiceActivity)?.Parameters;

        public FileTransferMethodInfo GetFileTransferMethodInfo(int fileTransferMethodHandle) => null;

        public IEnumerable<ReportData> GetGenerateReportsActivityData(int generateReportsActivityHandle) => null;

        public ImageMapData GetImageTransferMethodInfo(int imageTransferMethodHandle) => null;

        public InitPcmoverData GetInitPcmoverData() => Service.InitData;

        public AppInventoryAmount? GetMachineAppInventoryAmount(int machineHandle)
        {
            // Only a successful inventory of that machine counts; with none the result is null.
            var done = Service.Activities.Find(a => a is AppInventoryServiceActivity inventory &&
                inventory.ActivityServiceMachine.Handle == machineHandle && a.Info.State == ActivityState.Success);
            return (done as AppInventoryServiceActivity)?.AmountToDo;
        }

        public MachineData GetMachineData(int machineHandle) => GetServiceMachine(machineHandle)?.Data;

        /// <summary>
        /// Null means an unknown machine handle; a known machine has an empty user list.
        /// </summary>
        public IEnumerable<UserDetail> GetMachineUsers(int machineHandle) =>
            GetServiceMachine(machineHandle) == null ? null : new List<UserDetail>();

        public NetworkStatsData GetNetworkStats() => new NetworkStatsData();

        public NetworkTransferMethodInfo GetNetworkTransferMethodInfo(int networkTransferMethodHandle) =>
            (GetServiceTransferMethod(networkTransferMethodHandle) as ServiceNetworkTransferMethodData)?.NetworkTransferMethod;

        public string GetPublicProperty(string key)
        {
            string value = null;
            // A null key gives null instead of the ArgumentNullException TryGetValue would throw.
            if (key != null)
                lock (Service.PublicProperties)
                    Service.PublicProperties.TryGetValue(key, out value);
            return value;
        }

        public PcmoverStatusInfo GetPcmoverStatus() => Service.Status;

        /// <summary>
        /// The mock reports its own assembly version.
        /// </summary>
        public Version GetPcmoverVersion() => typeof(MockPcmoverService).Assembly.GetName().Version;

        public PcmTaskData GetTaskData(int taskHandle) => GetServiceTask(taskHandle)?.Data;

        public TaskSummaryData GetTaskSummaryData(int taskHandle, bool regularUsersOnly) =>
            GetServiceTask(taskHandle) == null ? null : new TaskSummaryData();

        public TransferProcessResult GetTaskTransferResult(int taskHandle) =>
            GetServiceTask(taskHandle) == null ? null : new TransferProcessResult();

        /// <summary>
        /// ThisMachine is set in the constructor, so this never returns null.
        /// </summary>
        public MachineData GetThisMachine() => Service.ThisMachine.Data;

        public TransferActivityParameters GetTransferActivityParameters(int transferActivityHandle) =>
            (Activity(transferActivityHandle) as TransferServiceActivity)?.Parameters;

        public TransferMethodData GetTransferMethodData(int transferMethodHandle) => GetServiceTransferMethod(transferMethodHandle)?.Data;

        /// <summary>
        /// Empty speeds for any transfer activity, null for any other handle.
        /// </summary>
        public TransferSpeeds GetTransferSpeeds(int transferActivityHandle) =>
            Activity(transferActivityHandle) is TransferServiceActivity ? new TransferSpeeds() : null;

        public WinUpgradeTransferMethodInfo GetWinUpgradeTransferMethodInfo(int winUpgradeTransferMethodHandle) => null;

        #endregion IPcmoverQuery
    }
}
