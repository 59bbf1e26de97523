/*
 * Adapts a PcmMonitor for WPF binding and turns its state into a display string, a reboot flag, a
 * transfer summary and two commands. Assigning Monitor moves the collection and PropertyChanged
 * handlers from the old monitor to the new one, then recomputes everything. After that, monitor
 * property changes arrive through OnMonitorPropertyChanged and go to CalculateRebootRequired and
 * CalculateState. CalculateState reads RebootRequired, so the reboot flag is always worked out
 * first, and a change to the flag itself recalculates State. Dispose only detaches the handlers.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.PcmMonitors.Properties;

namespace TransferManager.PcmMonitors.Computers
{
    /// <summary>
    /// Represents a target computer with properties that can be translated into XAML.
    /// </summary>
    public class PcmMonitorViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Null while no monitor is set, because it reads through the monitor.
        /// </summary>
        protected LlTraceSource Ts => _pcmMonitor?.Ts;
        private PcmMonitor      _pcmMonitor;
        public PcmMonitor Monitor
        {
            get => _pcmMonitor;
            set
            {
                // Assigning the same instance again returns here, so the recalculation and the
                // change notifications below are skipped.
                if (_pcmMonitor == value)
                {
                    return;
                }
                // The old monitor must be detached before the field is replaced. Otherwise its
                // events would keep updating this view model.
                RemoveMonitorNotifications();
                _pcmMonitor = value;
                if (_pcmMonitor != null)
                {
                    _pcmMonitor.Machines.CollectionChanged += Machines_CollectionChanged;
                    _pcmMonitor.Tasks.CollectionChanged    += Tasks_CollectionChanged;
                    _pcmMonitor.Activities.CollectionChanged    += Activities_CollectionChanged;
                    _pcmMonitor.PropertyChanged            += PcmServiceMonitor_PropertyChanged;
                }
                OnNewMonitor();
                // With a null monitor the lifted comparison null > 0 is false, so the activity
                // panel stays Collapsed.
                ActivityVisibility = (_pcmMonitor?.Activities.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
                // Both commands need a monitor; null while the constructor has not made them.
                OnMonitorClicked?.RaiseCanExecuteChanged();
                RebootCommand?.RaiseCanExecuteChanged();
                // The reboot flag is computed before the state because DetermineStateString
                // returns RequiresReboot ahead of any monitor state. If the flag changes, its
                // setter already runs CalculateState, and the second call changes nothing because
                // State ignores equal values.
                CalculateRebootRequired();
                CalculateState();
                RaisePropertyChanged(nameof(HostName));
                RaisePropertyChanged(nameof(MachineName));
                RaisePropertyChanged(nameof(DisplayName));
                RaisePropertyChanged(nameof(TransferStatus));

            }
        }
        /// <summary>
        /// Removes all four handlers from the current monitor and does nothing when there is none.
        /// It is shared by the Monitor setter and Dispose.
        /// </summary>
        private void RemoveMonitorNotifications()
        {
            if (_pcmMonitor != null)
            {
                _pcmMonitor.Machines.CollectionChanged            -= Machines_CollectionChanged;
                _pcmMonitor.Tasks.CollectionChanged               -= Tasks_CollectionChanged;
                _pcmMonitor.Activities.CollectionChanged          -= Activities_CollectionChanged;
                _pcmMonitor.PropertyChanged                       -= PcmServiceMonitor_PropertyChanged;
            }
        }
        public string HostName => Monitor?.HostName;
        public string MachineName => Monitor?.MachineName;
        public string DisplayName => Monitor?.DisplayName;

        private Visibility _activityVisibility = Visibility.Collapsed;
        public Visibility ActivityVisibility
        {
            get => _activityVisibility;
            set => SetProperty(ref _activityVisibility, value);
        }
        protected readonly IUnityContainer   _container;
        protected readonly IEventAggregator  _eventAggregator;

        /// <summary>
        /// A null monitor is accepted. State then becomes the NoMonitor resource, and both commands
        /// start disabled because their can-execute checks need a monitor.
        /// </summary>
        public PcmMonitorViewModel(PcmMonitor monitor, IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container      = container;
            _eventAggregator = eventAggregator;
            Monitor         = monitor;
            OnMonitorClicked    = new DelegateCommand(OnMonitorClickedCommand, CanOnMonitorClickedCommand);
            RebootCommand       = new DelegateCommand(RebootExecute, () => Monitor != null);
        }
        #region Update UI
        /// <summary>
        /// TransferStatus is built from the machine and task counts, so a change to either
        /// collection re-raises it.
        /// </summary>
        private void Machines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TransferStatus));
        }

        private void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(TransferStatus));
        }
        private void Activities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This handler is only attached while a monitor is set, so Monitor is not null here.
            ActivityVisibility = (Monitor.Activities.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
        }
        private void PcmServiceMonitor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnMonitorPropertyChanged(e);
        }

        /// <summary>
        /// Called when a PcmServiceMonitor property has changed.
        /// </summary>
        /// <param name="e">An instance of <see cref="PropertyChangedEventArgs"/> containing information about the property change </param>
        protected virtual void OnMonitorPropertyChanged(PropertyChangedEventArgs e)
        {
            // TransferState, ThisMachineInfo and IsActivityRunning affect only the State string.
            // The next group can also change the reboot flag, so it recomputes that first. Names
            // not listed are ignored.
            switch (e.PropertyName)
            {
                case nameof(PcmMonitor.TransferState):
                case nameof(PcmMonitor.ThisMachineInfo):
                case nameof(PcmMonitor.IsActivityRunning):
                    CalculateState();
                    break;
                case nameof(PcmMonitor.MonitorState):
                case nameof(PcmMonitor.Transfer):
                case nameof(PcmMonitor.RebootRequired):
                case nameof(PcmMonitor.IsPcmoverInaccessible):
                    CalculateRebootRequired();
                    CalculateState();
                    break;
                case nameof(PcmMonitor.MachineName):
                    RaisePropertyChanged(nameof(MachineName));
                    break;
                case nameof(PcmMonitor.DisplayName):
                    RaisePropertyChanged(nameof(DisplayName));
                    break;
            }
        }

        /// <summary>
        /// Called when a new Monitor has been set.
        /// </summary>
        protected virtual void OnNewMonitor()
        {
            RaisePropertyChanged(nameof(Monitor));
        }
        #endregion

        #region OnMonitorClickedCommand
        /// <summary>
        /// This event is raised when the monitor is clicked.  The subscribers get the monitor that was clicked.
        /// </summary>
        public DelegateCommand OnMonitorClicked    { get; private set; }
        private bool CanOnMonitorClickedCommand()
        {
            // Both the aggregator and a monitor are needed. The result is only re-queried when
            // RaiseCanExecuteChanged runs, which happens when Monitor is assigned.
            return _eventAggregator != null && Monitor != null;
        }
        private void OnMonitorClickedCommand()
        {
            _eventAggregator?.GetEvent<PcmMonitorEvents.PcmMonitorSelected>().Publish(Monitor);
        }
        #endregion

        #region RebootCommand
        public DelegateCommand RebootCommand { get; }
        /// <summary>
        /// Monitor is not null here because the command's can-execute check requires it. A Success
        /// result ends quietly; any other result is shown in a dialog as its string form.
        /// </summary>
        private async void RebootExecute()
        {
            var result = await Monitor.RebootAsync();
            if (result.Result == IssueCommandsResult.Success) return;
            await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, $"Reboot error: {result}");
        }
        #endregion
        #region RebootRequired

        private bool _rebootRequired;
        public bool RebootRequired
        {
            get => _rebootRequired;
            set   
            {
                // SetProperty returns true only when the value really changes, so State is
                // recalculated only on a flip of the flag.
                if( SetProperty(ref _rebootRequired, value))
                    CalculateState();
            }
        }
        private void CalculateRebootRequired()
        {
            RebootRequired = DetermineRebootRequired();
        }

        /// <summary>
        /// All five conditions must hold: a monitor exists, it has no Transfer object, it reports
        /// RebootRequired, PCmover is reachable, and it is not in UsePcmoverState. For example,
        /// RebootRequired true with a non-null Transfer gives false.
        /// </summary>
        private bool DetermineRebootRequired()
        {
            return Monitor != null &&
                   Monitor.Transfer == null && 
                   Monitor.RebootRequired && 
                   !Monitor.IsPcmoverInaccessible &&
                   Monitor.MonitorState.State != PcmMonitorState.MonitorState.UsePcmoverState ;
        }

        #endregion
        #region State
        private string _state = string.Empty;
        public string State
        {
            get => _state;
            set
            {
                // Equal values return without tracing, so each trace line records a real
                // transition in the form "old -> new".
                if (_state != value)
                {
                    Monitor?.TraceInformation($"{_state} -> {value}", nameof(State));
                    SetProperty(ref _state, value);
                }
            }
        }

        private void CalculateState()
        {
            State = DetermineStateString();
        }

        private string DetermineStateString()
        {
            // The order of precedence is: no monitor, then a required reboot, then the monitor
            // state with its nested load or PCmover state.
            if (Monitor == null)
            {
                return Resources.NoMonitor;
            }
            if (RebootRequired)
            {
                return Resources.RequiresReboot;
            }
            switch (Monitor.MonitorState.State)
            {
                case PcmMonitorState.MonitorState.UseLoadState:
                    switch (Monitor.MonitorState.LoadState)
                    {
                        case Elretra.PcmoverLoad.Contracts.LoadState.Loading:
                            return Resources.StateLoading;
                        case Elretra.PcmoverLoad.Contracts.LoadState.Loaded:
                            return Resources.StateLoaded;
                        case Elretra.PcmoverLoad.Contracts.LoadState.Failed:
                            // A failed load while PCmover is inaccessible is refined by
                            // ThisMachineInfo. Not a service gives StateMisconfigured, a service
                            // gives StateNeedToLogIn, and no info falls back to StateNotLoaded.
                            if(Monitor.IsPcmoverInaccessible)
                            {
                                var extra = Monitor.ThisMachineInfo;
                                if(extra != null)
                                {
                                    if( !extra.IsService)
                                    {
                                        return Resources.StateMisconfigured;
                                    }
                                    return Resources.StateNeedToLogIn;
                                }
                            }
                            return Resources.StateNotLoaded;
                        case Elretra.PcmoverLoad.Contracts.LoadState.Unloading:
                            return Resources.StateUnloading;
                        case Elretra.PcmoverLoad.Contracts.LoadState.NotLoaded:
                            return Resources.StateNotLoaded;
                    }
                    // A load state not handled above leaves this switch and ends at
                    // Resources.Invalid.
                    break;
                case PcmMonitorState.MonitorState.UsePcmoverState:
                    switch (Monitor.MonitorState.PcmoverState)
                    {
                        case PcmoverState.NotStarted:
                        case PcmoverState.Idle:
                            return Resources.PCmoverStateIdle;
                        case PcmoverState.Ready:
                        case PcmoverState.Running:
                            // Ready or Running shows TransferState on its own only when no
                            // callbacks are pending, an activity is running and no download is in
                            // progress. Otherwise TransferState is inserted into the
                            // CallbacksPending format. For example, one pending callback always
                            // takes the formatted branch.
                            if (Monitor.MonitorState.NumCallbacksPending > 0 || !Monitor.IsActivityRunning ||
                                Monitor.MonitorState.DownloadStatusInfo.State == Elretra.Download.Contracts.DownloadState.Downloading)
                            {
                                return $"{string.Format(Resources.CallbacksPending, Monitor.TransferState)}";
                            }
                            else
                            {
                                return Monitor.TransferState;
                            }
                        case PcmoverState.Initializing:
                            return Resources.PCmoverStateInit;
                        case PcmoverState.InitializationFailed:
                            return Resources.PCmoverStateInitFailed;
                        case PcmoverState.ShuttingDown:
                            return Resources.PCmoverStateShuttingDown;
                        case PcmoverState.Ended:
                        case PcmoverState.Termintated:
                            return Resources.PCmoverStateTerminated;
                        case PcmoverState.Rebooting:
                            return Resources.PCmoverStateRebooting;
                    }
                    // A PCmover state not listed above leaves this switch and ends at
                    // Resources.Invalid.
                    break;
                case PcmMonitorState.MonitorState.UnifiedFailed:
                    return Resources.MonitorStateUnifiedFailed;
                case PcmMonitorState.MonitorState.LoadFailed:
                    return Resources.MonitorStateLoadFailed;
                case PcmMonitorState.MonitorState.MonitorFailed:
                    return Resources.MonitorStateMonitorFailed;
                case PcmMonitorState.MonitorState.AddFailed:
                    return Resources.MonitorStateAddFailed;
                case PcmMonitorState.MonitorState.Unknown:
                    // An Unknown monitor state shows MonitorStateUsingUnified when the monitor has
                    // a unified endpoint, and an empty string otherwise.
                    if (_pcmMonitor.HasUnifiedEndpoint)
                    {
                        return Resources.MonitorStateUsingUnified;
                    }
                    return "";
            }
            // This is reached for any monitor state, load state or PCmover state the switches do
            // not return for.
            return Resources.Invalid;
        }
        public string TransferStatus
        {
            get
            {
                if (Monitor == null)
                {
                    return "";
                }
                else
                {
                    // The machine count and task count are passed as the first and second format
                    // arguments. TransferStatus is empty when there is no monitor.
                    return $"{string.Format(Resources.MachineTasks, Monitor.Machines.Count, Monitor.Tasks.Count)}";
                }

            }
        }

        #endregion

        #region Disposal
        /// <summary>
        /// Set after the first Dispose, so later calls do nothing. The monitor reference itself is
        /// kept; only its handlers are removed.
        /// </summary>
        protected bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    RemoveMonitorNotifications();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the garbage collector not to run a finalizer for this object, because cleanup
            // has already been done by this call.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
