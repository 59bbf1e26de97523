using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.PcmServiceEvents;
using TransferManager.PcmMonitors.Transfers;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Watches one computer: its loader, engine, download and unified services, through the
    /// monitor managers that its monitor loop updates, and what the engine holds.
    /// </summary>
    public class PcmMonitor : BindableBase, IComputerNames, IDisposable
    {
        /// <summary>
        /// The engine's items are about to be read again from the start.
        /// </summary>
        public class ClearMonitorData : PubSubEvent
        {
        }

        /// <summary>
        /// The engine's items were read; work out the transfer's state.
        /// </summary>
        public class PerformAnalysisEvent : PubSubEvent
        {
        }

        /// <summary>
        /// How long the monitor loop waits between passes when nothing wakes it.
        /// </summary>
        private const int MonitorInterval = 2000;

        private readonly UnifiedMonitorManager _unifiedManager;
        private readonly LoaderDirectMonitorManager _loaderManager;
        private readonly PcmoverDirectMonitorManager _pcmoverManager;
        private readonly DownloadDirectMonitorManager _downloadManager;
        /// <summary>
        /// An AutoResetEvent folds several wakes that arrive before the loop waits into one pass.
        /// </summary>
        private readonly AutoResetEvent _wakeEvent = new AutoResetEvent(false);
        private readonly Dictionary<string, string> _publicProperties = new Dictionary<string, string>();
        /// <summary>
        /// Written by Dispose on one thread and read by the loop on another, hence volatile.
        /// </summary>
        private volatile bool _disposed;

        /// <summary>
        /// Whether each change the engine reports is analyzed at once; off while the engine's items
        /// are read again.
        /// </summary>
        internal bool _analyzeAfterChange = true;

        public PcmMonitor(PcmServiceModel model, IPcmoverWcf pcmoverWcf, IEventAggregator eventAggregator, LlTraceSource ts, bool isAdded)
        {
            Model = model;
            PcmoverWcf = pcmoverWcf;
            EventAggregator = eventAggregator;
            Ts = ts;
            IsAdded = isAdded;
            MonitorState = new PcmMonitorState(this);
            // Any change inside the state is raised as a change of MonitorState itself, so
            // bindings to it refresh.
            MonitorState.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(MonitorState));
            // Any endpoint change wakes the loop at once instead of after the interval.
            Model.Endpoints.PropertyChanged += (s, e) => UpdateConnection();

            // With the default thread option these handlers run on the publishing thread, several
            // at once, hence the lock on Activities in each.
            PcmServiceEventAggregator.GetEvent<ClearMonitorData>().Subscribe(OnClearMonitorData);
            PcmServiceEventAggregator.GetEvent<PerformAnalysisEvent>().Subscribe(OnPerformAnalysis);
            PcmServiceEventAggregator.GetEvent<PcmoverMonitorUpdateStatusInfo>().Subscribe(OnStatus);
            PcmServiceEventAggregator.GetEvent<MonitorActivityChanged>().Subscribe(OnActivityChanged);
            PcmServiceEventAggregator.GetEvent<MonitorProgress>().Subscribe(OnProgress);
            PcmServiceEventAggregator.GetEvent<MonitorMachineChanged>().Subscribe(c => OnItemChanged(Machines, c, m => m.Handle));
            PcmServiceEventAggregator.GetEvent<MonitorTaskChanged>().Subscribe(c => OnItemChanged(Tasks, c, t => t.Handle));
            PcmServiceEventAggregator.GetEvent<MonitorPublicPropertyChanged>().Subscribe(OnPublicPropertyChanged);
            PcmServiceEventAggregator.GetEvent<DownloadMonitorUpdateStatusInfo>().Subscribe(s => MonitorState.DownloadStatusInfo = s);
            // The filter lets only this monitor's load-state change wake its loop; without an
            // outer aggregator nothing wakes it this way.
            EventAggregator?.GetEvent<PcmMonitorEvents.LoadStateChanged>().Subscribe(m => _wakeEvent.Set(), filter: m => m == this);

            _unifiedManager = new UnifiedMonitorManager(this);
            _loaderManager = new LoaderDirectMonitorManager(this);
            _pcmoverManager = new PcmoverDirectMonitorManager(this);
            _downloadManager = new DownloadDirectMonitorManager(this);
            // The loop starts last, once all four managers exist.
            Task.Run(MonitorLoop);
        }

        #region What the monitor is made of

        public PcmServiceModel Model { get; }

        public IPcmoverWcf PcmoverWcf { get; }

        public IEventAggregator EventAggregator { get; }

        /// <summary>
        /// The events of this computer's services, which only this monitor and its managers see.
        /// </summary>
        public EventAggregator PcmServiceEventAggregator { get; } = new EventAggregator();

        public LlTraceSource Ts { get; }

        public PcmMonitorState MonitorState { get; }

        public bool IsAdded { get; }

        #endregion

        #region Names

        public string HostName => Model.HostName;

        public string MachineName => ThisMachineInfo?.MachineName;

        public string DisplayName => ComputerNames.GetDisplayName(HostName, MachineName);

        #endregion

        #region Services

        private LoaderInfo _thisMachineInfo;

        /// <summary>
        /// What the loader tells of this computer; null until the loader answered.
        /// </summary>
        public LoaderInfo ThisMachineInfo
        {
            get => _thisMachineInfo;
            set
            {
                // SetProperty gives false for an equal value, so the dependent names and the
                // reboot check are left alone then.
                if (SetProperty(ref _thisMachineInfo, value))
                {
                    RaisePropertyChanged(nameof(MachineName));
                    RaisePropertyChanged(nameof(DisplayName));
                    CalculateRebootRequired();
                }
            }
        }

        public AvailablePcmoverContracts UnifiedContracts => _unifiedManager.AvailableContracts;

        public bool HasPcmoverUnifiedContract => UnifiedContracts.HasFlag(AvailablePcmoverContracts.Control);

        public bool HasLoaderUnifiedContract => UnifiedContracts.HasLoader();

        public bool HasUnifiedEndpoint => Model.Endpoints.HasUnifiedEndpoint;

        public bool HasEndpoints => Model.Endpoints.HasAny;

        public bool IsPcmoverMonitorAvailable => Model.Endpoints.PcmoverMonitorEndpoint != null || HasPcmoverUnifiedContract;

        public bool IsLoaderAvailable => Model.Endpoints.HasLoaderEndpoint || HasLoaderUnifiedContract;

        private bool _rebootRequired;

        public bool RebootRequired
        {
            get => _rebootRequired;
            private set => SetProperty(ref _rebootRequired, value);
        }

        private bool _isPcmoverInaccessible;

        /// <summary>
        /// The loader can't reach PCmover's program on this computer.
        /// </summary>
        public bool IsPcmoverInaccessible
        {
            get => _isPcmoverInaccessible;
            private set => SetProperty(ref _isPcmoverInaccessible, value);
        }

        public void CalculateRebootRequired()
        {
            var info = ThisMachineInfo;
            // Until the loader answers, neither a reboot nor an inaccessible PCmover is reported.
            RebootRequired = info != null && info.RebootPending != RebootPendingReasons.None;
            IsPcmoverInaccessible = info != null && !info.IsPcmoverAccessible;
        }

        /// <summary>
        /// The endpoints or the unified contracts changed: every manager looks at its connection
        /// again on the next pass, which starts now.
        /// </summary>
        public void UpdateConnection()
        {
            _unifiedManager.EndpointChanged = true;
            _loaderManager.EndpointChanged = true;
            _pcmoverManager.EndpointChanged = true;
            _downloadManager.EndpointChanged = true;
            _wakeEvent.Set();
        }

        /// <summary>
        /// Updates the managers one after the other, then again at each wake or interval, until
        /// disposed; then closes their connections.
        /// </summary>
        private async Task MonitorLoop()
        {
            while (!_disposed)
            {
                try
                {
                    // The unified manager goes first, since the availability checks here read its
                    // contracts.
                    await _unifiedManager.Update();
                    await _loaderManager.Update();
                    await _pcmoverManager.Update();
                    await _downloadManager.Update();
                }
                catch (Exception ex)
                {
                    TraceException(ex, nameof(MonitorLoop));
                }

                // Waits up to 2000 ms, or less when woken.
                _wakeEvent.WaitOne(MonitorInterval);
                if (!_disposed)
                {
                    // Marks every endpoint changed after each wait, so every pass looks at all
                    // connections again, woken or not.
                    UpdateConnection();
                }
            }

            // Managers are disposed after the loop ends, so no Update runs during disposal, and in
            // the reverse order of their creation.
            _downloadManager.Dispose();
            _pcmoverManager.Dispose();
            _loaderManager.Dispose();
            _unifiedManager.Dispose();
        }

        #endregion

        #region The engine's items

        public ObservableCollection<MachineData> Machines { get; } = new ObservableCollection<MachineData>();

        public ObservableCollection<PcmTaskData> Tasks { get; } = new ObservableCollection<PcmTaskData>();

        public ObservableCollection<ActivityModel> Activities { get; } = new ObservableCollection<ActivityModel>();

        public PcmoverServiceAnalysis Analysis { get; private set; } = new PcmoverServiceAnalysis();

        private string _transferState = string.Empty;

        public string TransferState
        {
            get => _transferState;
            private set => SetProperty(ref _transferState, value);
        }

        private bool _isActivityRunning;

        public bool IsActivityRunning
        {
            get => _isActivityRunning;
            private set => SetProperty(ref _isActivityRunning, value);
        }

        private void OnClearMonitorData()
        {
            // This lock guards all three collections and the public properties.
            lock (Activities)
            {
                Activities.Clear();
                Machines.Clear();
                Tasks.Clear();
                _publicProperties.Clear();
            }
        }

        private void OnStatus(PcmoverStatusInfo status)
        {
            MonitorState.PcmoverStatusInfo = status;
            AnalyzeAfterChange();
        }

        private void OnActivityChanged(DataChangeInfo<ActivityInfo> change)
        {
            lock (Activities)
            {
                // Deleting an activity that isn't there removes nothing, as Remove of null gives
                // false.
                var model = Activities.FirstOrDefault(a => a.Info.Handle == change.Data.Handle);
                if (change.Change == MonitorChangeType.Deleted)
                    Activities.Remove(model);
                else if (model == null)
                    Activities.Add(new ActivityModel(change.Data, null));
                else
                    model.Info = change.Data;
            }
            AnalyzeAfterChange();
        }

        private void OnProgress(ActivityProgressInfo info)
        {
            lock (Activities)
            {
                // Progress of an unknown activity is dropped, and progress alone triggers no
                // analysis, so the percentage in TransferState is only refreshed by the next
                // change.
                var model = Activities.FirstOrDefault(a => a.Info.Handle == info.ActivityInfo.Handle);
                if (model != null)
                    model.Progress = info.ProgressInfo;
            }
        }

        private void OnItemChanged<T>(IList<T> items, DataChangeInfo<T> change, Func<T, int> handle)
        {
            lock (Activities)
            {
                // Items are matched by handle, the first match winning; a delete of an unknown
                // handle is ignored and a change of one adds it.
                var index = items.Select(handle).ToList().IndexOf(handle(change.Data));
                if (change.Change == MonitorChangeType.Deleted)
                {
                    if (index >= 0)
                        items.RemoveAt(index);
                }
                else if (index < 0)
                    items.Add(change.Data);
                else
                    items[index] = change.Data;
            }
            AnalyzeAfterChange();
        }

        private void OnPublicPropertyChanged(KeyValuePair<string, string> property)
        {
            lock (Activities)
            {
                // A null value removes the key.
                if (property.Value == null)
                    _publicProperties.Remove(property.Key);
                else
                    _publicProperties[property.Key] = property.Value;
            }
            AnalyzeAfterChange();
        }

        private void AnalyzeAfterChange()
        {
            if (_analyzeAfterChange)
                Analyze();
        }

        private void OnPerformAnalysis()
        {
            Analyze();
            // Analyzes once for all the items just read, then resumes analysis after each change.
            _analyzeAfterChange = true;
        }

        /// <summary>
        /// The transfer's state is the running activity's, else the last activity's; the
        /// transfer's id is the engine's public property.
        /// </summary>
        private void Analyze()
        {
            ActivityModel running;
            ActivityModel last;
            lock (Activities)
            {
                // A new analysis with its own copies of the lists, so readers of an earlier one
                // never see it change.
                Analysis = new PcmoverServiceAnalysis
                {
                    PcmoverInfo = MonitorState.PcmoverStatusInfo,
                    Activities = Activities.Select(a => a.Info).ToList(),
                    PublicProperties = new Dictionary<string, string>(_publicProperties)
                };
                // The first active activity counts as running; without one, the last to arrive
                // stands for the transfer.
                running = Activities.FirstOrDefault(a => a.Info.State == ActivityState.Active);
                last = running ?? Activities.LastOrDefault();
            }

            var state = last == null ? string.Empty : $"{last.Type}: {last.Status}";
            // E.g. activities A done and B active at 40 give B's "Type: Status 40%"; at 0 % no
            // percentage is added, and with no activity the state is empty.
            if (running != null && running.Percentage > 0)
                state += $" {running.Percentage}%";
            Analysis.TransferState = state;
            IsActivityRunning = running != null;
            TransferState = state;
        }

        #endregion

        #region Transfer

        private IDriveTransfer _transfer;

        /// <summary>
        /// The transfer that drives this computer, if any.
        /// </summary>
        public IDriveTransfer Transfer
        {
            get => _transfer;
            set
            {
                if (SetProperty(ref _transfer, value))
                {
                    EventAggregator?.GetEvent<PcmMonitorEvents.PcmMonitorTransferChanged>().Publish(this);
                }
            }
        }

        public bool IsInDrivenTransfer => Transfer != null;

        /// <summary>
        /// Has the loader load PCmover unless it is loaded, then waits until PCmover's control
        /// endpoint is known; an engine known without a loader is available as it is.
        /// </summary>
        public async Task<LoadPcmoverResultInfo> LoadPcmoverServiceAsync(int timeoutMs)
        {
            var connection = await ConnectToLoaderAsync();
            if (connection == null)
                return new LoadPcmoverResultInfo(HasPcmoverControl ? LoadPcmoverResult.PcmoverAvailable : LoadPcmoverResult.CouldNotConnectToLoader);
            try
            {
                // The deadline starts after connecting, so the time to connect isn't counted.
                var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
                var loader = connection.LoaderInterface;
                var state = loader.GetLoaderInfo(LoaderInfoFlags.Base).State;
                // Only a not-loaded PCmover is loaded; any other state is just waited on.
                if (state == LoadState.NotLoaded)
                {
                    var result = loader.Load(null);
                    if (result != LoadResult.Success)
                        return new LoadPcmoverResultInfo(result);
                }
                // Both must hold: the loader reports Loaded and a control endpoint or contract is
                // known; polled every 100 ms, so 5000 ms allows about 50 polls.
                while (loader.GetLoaderInfo(LoaderInfoFlags.Base).State != LoadState.Loaded || !HasPcmoverControl)
                {
                    // A timeout gives EndpointNotFound even while the loader hasn't reached
                    // Loaded.
                    if (DateTime.Now > deadline)
                        return new LoadPcmoverResultInfo(LoadPcmoverResult.EndpointNotFound);
                    await Task.Delay(100);
                }
                return new LoadPcmoverResultInfo(LoadPcmoverResult.PcmoverAvailable);
            }
            catch (Exception ex)
            {
                TraceException(ex, nameof(LoadPcmoverServiceAsync));
                return new LoadPcmoverResultInfo(LoadResult.UnexpectedError);
            }
            finally
            {
                // The connection is closed on every way out, the early returns included.
                connection.Close();
            }
        }

        private bool HasPcmoverControl => Model.Endpoints.PcmoverControlEndpoint != null || HasPcmoverUnifiedContract;

        private async Task<IPcmoverLoaderConnection> ConnectToLoaderAsync()
        {
            var endpoints = Model.Endpoints;
            // A loader endpoint of its own is preferred over the unified service.
            if (endpoints.HasLoaderEndpoint)
                return await PcmoverWcf.ConnectToLoaderAsync(endpoints.LoaderUiEndpoint, endpoints.LoaderServiceEndpoint);
            if (!HasLoaderUnifiedContract)
                return null;
            // Loading needs no callbacks, so none are given.
            var unified = await PcmoverWcf.ConnectToUnifiedAsync(endpoints.UnifiedEndpoint, new PcmoverUnifiedCallback(null, null, null, null, null));
            return unified == null ? null : new UnifiedLoadConnection(unified, true);
        }

        /// <summary>
        /// A control connection to the engine: its own, else through the unified service.
        /// </summary>
        public async Task<IPcmoverControlConnection> GetPcmoverControlConnectionAsync(IPcmoverControlCallback callback)
        {
            var endpoints = Model.Endpoints;
            // The engine's own control endpoint is preferred over the unified service.
            if (endpoints.PcmoverControlEndpoint != null)
                return await PcmoverWcf.ConnectToPcmoverControlAsync(endpoints.PcmoverControlEndpoint, callback);
            if (!HasPcmoverUnifiedContract)
                return null;
            var unified = await PcmoverWcf.ConnectToUnifiedAsync(endpoints.UnifiedEndpoint, new PcmoverUnifiedCallback(null, callback, callback, null, null));
            return unified == null ? null : new UnifiedPcmoverControlConnection(unified, true);
        }

        /// <summary>
        /// Has the engine reboot the computer, PCmover being loaded for it first.
        /// </summary>
        public async Task<IssueCommandsResultInfo> RebootAsync()
        {
            var engine = new PcmMonitorClientEngine(this, Ts);
            var result = new IssueCommandsResultInfo { ConnectionResult = await engine.ConnectToControlAsync(new PcmoverUnifiedCallback(null, null, null, null, null)) };
            try
            {
                // The engine must be connected and then made controller before it takes the reboot
                // command.
                if (!result.ConnectionResult.IsConnected)
                    result.Result = IssueCommandsResult.CannotConnect;
                else if (!engine.BecomeController())
                    result.Result = IssueCommandsResult.CannotControl;
                else
                    result.Result = engine.ControlInterface.Reboot(0) ? IssueCommandsResult.Success : IssueCommandsResult.CommandFailed;
            }
            catch (Exception ex)
            {
                TraceException(ex, nameof(RebootAsync));
                result.Result = IssueCommandsResult.UnexpectedException;
            }
            // Reached after any exception in the commands too, so the connection is always closed.
            engine.CloseConnection();
            return result;
        }

        #endregion

        #region Tracing

        public void TraceInformation(string message, string category) => Ts.TraceInformation($"{HostName} {category}: {message}");

        /// <summary>
        /// A missing category leaves an empty one after the host name.
        /// </summary>
        public void TraceVerbose(string message, string category = null) => Ts.TraceVerbose($"{HostName} {category}: {message}");

        public void TraceError(string message, string category) => Ts.TraceError($"{HostName} {category}: {message}");

        public void TraceException(Exception ex, string category) => Ts.TraceException(ex, $"{HostName} {category}");

        #endregion

        /// <summary>
        /// Stops the monitor loop, which then closes the connections.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before the wake, so the woken loop sees it and ends; the connections
            // are closed on the loop's thread after Dispose returns.
            _disposed = true;
            _wakeEvent.Set();
        }
    }
}
