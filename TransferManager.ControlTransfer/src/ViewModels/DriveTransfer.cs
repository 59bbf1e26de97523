/*
 * Runs a single transfer from start to finish. A background task prepares PCmover service engines
 * on one machine, or on an old and a new machine. Then, on the UI dispatcher, it starts a
 * PcmoverUiBootstrapper that hosts the wizard against the new machine. State moves from Preparing
 * to Transferring, and then to Completed when the hosted UI leaves its Active state. Any setup
 * failure moves it to Failed instead. StatusMessage shows the engine monitor's transfer state
 * while an engine exists. In two-machine mode the old machine's engine is prepared at the same
 * time as the new one, handles reverse-connection requests and is shut down at the end. The fields
 * _engine, _oldEngine and _pcmoverBootstrapper are written from background tasks and read on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using Prism.Mvvm;
using Unity;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Infrastructure;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure.Prism;
using TransferManager.ControlTransfer.Views;
using Prism.Regions;
using Prism.Events;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using System.ServiceModel;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using WizardModule;
using Unity.Utility;

namespace TransferManager.ControlTransfer.ViewModels
    {
    public class DriveTransfer : BindableBase, IDriveTransfer
        {
        /// <summary>
        /// Fallback text, shown whenever there is no engine or the transfer has failed.
        /// </summary>
        private string _statusMessage = "Inactive";

        protected readonly IUnityContainer _container;
        private readonly ITransferManagerConfiguration _config;
        protected PcmoverUiBootstrapper _pcmoverBootstrapper;
        private ClientEngine _engine;
        private DriveTransferState _state;
        protected bool _isActive;
        private TransferResultEnum _transferResult;
        /// <summary>
        /// Ensures the teardown in CheckState runs only once, even though CheckState is called
        /// again on every later UI state change.
        /// </summary>
        private bool _hasShutdown;
        /// <summary>
        /// Set only in two-machine mode. In single-machine mode it stays null, so the
        /// reverse-connection and shutdown calls on it are skipped.
        /// </summary>
        private ClientEngine _oldEngine;

        protected LlTraceSource Ts { get; }

        /// <summary>
        /// Moves the Mon.PropertyChanged subscription from the previous engine to the new one, so
        /// StatusMessage notifications follow the current engine. Setting null only unsubscribes.
        /// </summary>
        protected ClientEngine Engine
            {
            get { return _engine; }
            set
                {
                if (_engine != value && _engine != null)
                    {
                    _engine.Mon.PropertyChanged -= Mon_PropertyChanged;
                    }

                _engine = value;

                if (_engine != null)
                    {
                    _engine.Mon.PropertyChanged += Mon_PropertyChanged;
                    }

                RaisePropertyChanged();
                RaisePropertyChanged(nameof(StatusMessage));
                }
            }

        private void Mon_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            // Only TransferState matters here, because the StatusMessage getter reads it.
            if (e.PropertyName == nameof(PcmoverTransferState.TransferState))
                {
                RaisePropertyChanged(nameof(StatusMessage));
                }
            }

        /// <summary>
        /// While an engine exists and State is not Failed, the getter returns the monitor's live
        /// transfer state. Otherwise it returns the stored text. The setter ignores writes once
        /// State is Failed, so the failure text stays visible. With an engine present, it stores
        /// the text without raising a notification, because the getter is showing the monitor value
        /// anyway.
        /// </summary>
        public string StatusMessage
            {
            get
                {
                if (Engine != null && State != DriveTransferState.Failed)
                    {
                    return Engine.Mon.TransferState;
                    }

                return _statusMessage;
                }
            set
                {
                if (State == DriveTransferState.Failed)
                    {
                        return;
                    }

                if (Engine == null)
                    {
                    SetProperty(ref _statusMessage, value);
                    return;
                    }

                _statusMessage = value;
                }
            }

        public DriveTransferState State
            {
            get { return _state; }
            set { SetProperty(ref _state, value); }
            }

        /// <summary>
        /// Only a change to true brings the hosted shell to the front. Turning it off does nothing
        /// beyond the notification.
        /// </summary>
        public bool IsActive
            {
            get { return _isActive; }
            set
                {
                if (SetProperty(ref _isActive, value))
                    {
                    if (_isActive)
                        {
                        _pcmoverBootstrapper?.Activate();
                        }
                    }
                }
            }

        public string TransferId { get; set; }
        /// <summary>
        /// Null until the UI has been started.
        /// </summary>
        public string ReportFolder => _pcmoverBootstrapper?.UiVm?.ReportFolder;

        public TransferResultEnum TransferResult
            {
            get
                {
                return _transferResult;
                }
            set
                {
                if (SetProperty(ref _transferResult, value))
                    {
                    Ts.TraceVerbose($"DriveTransfer TransferResult = {value}");
                    }
                }
            }

        /// <summary>
        /// Leaves the container, the configuration and the trace source null.
        /// </summary>
        [Obsolete("Used for design and view initialization")]
        public DriveTransfer()
            {
            }

        public DriveTransfer(
         IUnityContainer container,
         ITransferManagerConfiguration config,
         LlTraceSource ts)
            {
            _container = container;
            _config = config;
            Ts = ts;
            // A fresh id that Start may replace with the transfer id stored in a machine's
            // analysis.
            TransferId = Guid.NewGuid().ToString();
            }

        ~DriveTransfer()
            {
            // Dispose suppresses finalization, so this runs only if Dispose was never called.
            Dispose();
            }

        private void SetInitializationFailure(string message)
            {
            Ts.TraceCaller(message);

            // The order matters. The message must be set while State is not yet Failed, because
            // once it is Failed the setter discards any message.
            StatusMessage = message;
            State = DriveTransferState.Failed;
            }

        protected WizardParameters GetWizardParameters(PcmMonitor mon, LaunchTransferRequestInfo launchInfo)
            {
            StatusMessage = "Start Wizard";

            // Prefers the control endpoint and falls back to the unified one. If neither exists,
            // the transfer is marked Failed and null is returned, and callers then clear their
            // engines.
            EndpointAddress address = mon.Model.Endpoints.PcmoverControlEndpoint ?? mon.Model.Endpoints.UnifiedEndpoint;
            if (address == null)
                {
                Ts.TraceInformation("No control endpoint available to take control of the computer");
                SetInitializationFailure("No control endpoint");
                return null;
                }

            IDictionary env = mon.ThisMachineInfo?.EnvironmentVariables;

            // ConnectionId carries TransferId, the same id that is given to the engines in
            // two-machine mode.
            return new WizardParameters
                {
                CompactUI = true,
                PcmoverServiceAddress = address,
                ConnectToService = mon.PcmoverWcf.GetConnector(address),
                DisableRecord = true,
                Newpol = true,
                PolicyInfo = launchInfo.PolicyInfo,
                AuthInfo = launchInfo.AuthInfo,
                ServiceEnvironment = env == null ? null : new EnvLookup(env),
                ConnectionId = TransferId,
                };
            }


        /// <summary>
        /// Must run on the UI thread, as both callers ensure through the dispatcher, and Engine
        /// must be non-null. The work folder is created before the bootstrapper is built because
        /// its constructor opens its log file in p.LogFolder.
        /// </summary>
        protected void StartUi(WizardParameters p, string title, PcmMonitor mon)
            {
            Ts.TraceCaller("Starting PCmover UI for " + Engine.HostName);

            // Single-machine mode uses the host name alone. Otherwise, with Source "OLD" and host
            // "NEW", the folder name is "OLD_NEW_" followed by a yyyyMMdd_HHmmss stamp.
            string nameToUse = p.SingleMachineMode == true ? Engine.HostName : p.Source + "_" + Engine.HostName;
            string dateTimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string folderName = nameToUse + "_" + dateTimeStamp;

            bool isElevated = IdentityHelper.IsAdministrator;

            string workFolder = Path.Combine(_config.WorkFolder, folderName);

            CodeHelper.trycatch( () =>
                {
                Directory.CreateDirectory(workFolder);
                });

            // Must be set before the bootstrapper is constructed, since its constructor writes the
            // log into this folder.
            p.LogFolder = workFolder;
            p.ReportFolder = workFolder;

            _pcmoverBootstrapper = new PcmoverUiBootstrapper(_container, p, title, mon, container =>
                {
                // Subscribes in the instance's own event aggregator, with delivery on the UI
                // thread. Passing false for keepSubscriberReferenceAlive means Prism holds only a
                // weak reference to the handler.
                container.Resolve<IEventAggregator>().GetEvent<RequestReverseConnection>().Subscribe(OnRequestReverseConnection, ThreadOption.UIThread, false);
                });

            // Builds the container and the shell and starts the modules. UiVm is set once this
            // returns.
            _pcmoverBootstrapper.Run();

            if (_pcmoverBootstrapper.UiVm != null)
                {
                _pcmoverBootstrapper.UiVm.PropertyChanged += UiVm_PropertyChanged;
                }

            State = DriveTransferState.Transferring;
            StatusMessage = "Active Transfer";

            // Checked at once in case the UI view model has already left Active by the time Run
            // returns.
            CheckState();
            }

        private void OnRequestReverseConnection(ReverseConnectionArgs args)
            {
            // Requests are forwarded to the old machine's engine. In single-machine mode nothing
            // happens.
            _oldEngine?.AttemptReverseConnection( args.machine, args.SetDirection, args.UseSSL);
            }

        private void UiVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            if (e.PropertyName == nameof(PcmoverUiViewModel.State))
                {
                PcmoverUiViewModel vm = _pcmoverBootstrapper?.UiVm;
                if (vm != null)
                    {
                    Ts.TraceCaller($"{vm.TransferName} {vm.State}");
                    }
                CheckState();
                }
            }

        /// <summary>
        /// Runs when the UI first leaves Active. The UI transfer state maps Failed, Completed and
        /// Cancelled to the matching result, and any other state leaves TransferResult unchanged.
        /// The service is closed only if the UI exited with ExitedEngineTerminated.
        /// </summary>
        private void CheckState()
            {
            if (_pcmoverBootstrapper.UiVm.State != PcmoverUiViewModel.UiState.Active && !_hasShutdown)
                {
                _hasShutdown = true;

                bool closeService = _pcmoverBootstrapper.UiVm.State == PcmoverUiViewModel.UiState.ExitedEngineTerminated;

                switch (_pcmoverBootstrapper.UiVm.TransferState)
                    {
                    case TransferStateEnum.Failed:
                        {
                        TransferResult = TransferResultEnum.Fail;
                        } break;

                    case TransferStateEnum.Completed:
                        {
                        TransferResult = TransferResultEnum.Complete;
                        } break;

                    case TransferStateEnum.Cancelled:
                        {
                        TransferResult = TransferResultEnum.Cancelled;
                        } break;
                    }

                // The teardown is queued on the dispatcher instead of running inline. It removes
                // the shell, shuts down the old engine and then marks the transfer Completed.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                    Ts.TraceInformation($"{Engine?.Mon.HostName} PCmover UI is no longer active ({_pcmoverBootstrapper.UiVm.State}). Removing the shell");

                    _pcmoverBootstrapper.RemoveShell();

                    _oldEngine?.Shutdown(closeService);

                    State = DriveTransferState.Completed;
                    }));
                }
            }

        private void StartOneMachine(LaunchTransferRequestInfo launchInfo)
            {
            PcmMonitor mon = launchInfo.Machines.OnlyMachine;

            // A transfer id already stored in the machine's analysis replaces the generated one.
            if (mon.Analysis.TransferId != null)
                {
                TransferId = mon.Analysis.TransferId;
                }

            // Everything in this task runs on the thread pool, so State and StatusMessage
            // notifications are raised from there.
            Task.Run(async () =>
                            {
                State = DriveTransferState.Preparing;

                try
                    {
                    Engine = new ClientEngine(mon, Ts);

                    StatusMessage = "Loading PCmover service";

                    LoadPcmoverResultInfo result = await Engine.LoadPcmoverServiceAsync();
                    // A failed load marks the transfer Failed with the result text and clears
                    // Engine, which also unsubscribes its monitor.
                    if (result.Result != LoadPcmoverResult.Success)
                        {
                        SetInitializationFailure($"Could not load PCmover service: {result}");
                        Engine = null;
                        return;
                        }

                    WizardParameters p = GetWizardParameters(mon, launchInfo);
                    if (p == null)
                        {
                        Engine = null;
                        return;
                        }

                    // Makes StartUi name the work folder after the host alone.
                    p.SingleMachineMode = true;

                    // StartUi builds WPF views, so it is sent to the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                        StartUi(p, mon.DisplayName, mon);
                        }));
                    }
                catch (Exception exc)
                    {
                    Ts.TraceException(exc);
                    SetInitializationFailure("Exception: " + exc.Message);
                    Engine = null;
                    }
                });

            }


        public void Start(LaunchTransferRequestInfo launchInfo)
            {
            TransferMonitors machines = launchInfo?.Machines;
            // A null request or a null machine list is ignored.
            if (machines == null) return;

            if (machines.HasOnlyOne)
                {
                StartOneMachine(launchInfo);
                return;
                }

            // Anything other than exactly one or two machines leaves the transfer untouched in its
            // initial state.
            if (!machines.HasTwo)
                {
                // Not doable
                return;
                }

            // The new machine's stored transfer id is preferred, then the old machine's. Only if
            // neither exists is the generated id kept.
            string id = machines.NewMachine.Analysis.TransferId ?? machines.OldMachine.Analysis.TransferId;
            if (id != null)
                {
                TransferId = id;
                }

            Task.Run(async () =>
                      {
                          State = DriveTransferState.Preparing;

                          try
                              {
                              // Both preparation tasks are started before either is awaited, so
                              // they run concurrently, and both are always awaited. Each one
                              // writes StatusMessage, so the text shown is whichever was written
                              // last.
                              _oldEngine = new ClientEngine(machines.OldMachine, Ts) { TransferId = TransferId };
                              Task<string> oldTask = PrepareOldAsync(_oldEngine, launchInfo, machines.NewMachine);

                              Engine = new ClientEngine(machines.NewMachine, Ts) { TransferId = TransferId };
                              Task<string> newTask = PrepareNewAsync(Engine);

                              string oldResult = await oldTask;
                              string newResult = await newTask;

                              // If both sides failed, the old machine's error is the one reported.
                              if (oldResult != null || newResult != null)
                                  {
                                  SetInitializationFailure(oldResult ?? newResult);

                                  Engine = null;
                                  // The old engine has already taken control, so it is shut down
                                  // and its service is closed.
                                  _oldEngine.Shutdown(true);
                                  return;
                                  }

                              WizardParameters p = GetWizardParameters(machines.NewMachine, launchInfo);
                              if (p == null)
                                  {
                                  Engine = null;
                                  _oldEngine.Shutdown(true);
                                  return;
                                  }

                              // The wizard runs against the new machine, and these fields tell it
                              // where the source machine is and which certificate it uses.
                              p.Source = machines.OldMachine.MachineName;
                              p.SourceAddress = machines.OldMachine.HostName;
                              p.SourceCertificate = _oldEngine.GetDefaultCertificateName();
                              p.DestAddress = machines.NewMachine.HostName;

                              // Unlike the single-machine path, this one does nothing when no WPF
                              // Application exists.
                              Application.Current?.Dispatcher.BeginInvoke(
                              new Action(() =>
                                  {
                                  StartUi(p, machines.Title, machines.NewMachine);
                                  }));
                              }
                          catch (Exception exc)
                              {
                              Ts.TraceException(exc);
                              SetInitializationFailure("Exception: " + exc.Message);
                              Engine = null;
                              _oldEngine?.Shutdown(true);
                              }
                          });
            }

        /// <summary>
        /// Returns null on success or an error string. It connects to the old machine's control
        /// endpoint, initializes PCmover with the configured edition and policy, tags the service
        /// as the source for this transfer, and starts the old-machine activities.
        /// </summary>
        private async Task<string> PrepareOldAsync(ClientEngine oldEngine, LaunchTransferRequestInfo launchInfo, PcmMonitor newMon)
            {
            StatusMessage = "Loading and Connecting to PCmover service on old";

            ConnectToPcmoverResultInfo control = await oldEngine.ConnectToControlAsync();
            if (!control.IsConnected)
                {
                return $"Could not connect to Control endpoint on old computer: {control}";
                }

            StatusMessage = "Taking control of PCmover service on old";

            if (!oldEngine.InitializePcmover(_config.PcmoverEngineEdition, launchInfo.PolicyInfo, out string error))
                {
                return "Error initializing PCmover on old computer: " + error;
                }

            // A resumed session keeps the target, role and transfer id it already has.
            if (!oldEngine.IsResuming)
                {
                oldEngine.ControlInterface.SetPublicProperty(PublicProperties.ConfiguredTargetProperty, newMon.HostName);
                oldEngine.ControlInterface.SetPublicProperty(PublicProperties.SrcOrDstProperty, PublicProperties.SrcValue);
                oldEngine.ControlInterface.SetPublicProperty(PublicProperties.IsSingleMachineModeProperty,
                    Elretra.Pcmover.Contracts.PcmoverProperties.TrueFalseValue(false));
                oldEngine.ControlInterface.SetPublicProperty(PublicProperties.TransferIdProperty, TransferId);
                }

            StatusMessage = "Starting initial activities on old";

            if (!oldEngine.StartInitialOldMachineActivities())
                {
                return "Error starting old computer activities";
                }

            return null;
            }

        /// <summary>
        /// Returns null on success, or an error string describing why the service on the new
        /// machine did not load.
        /// </summary>
        private async Task<string> PrepareNewAsync(ClientEngine newEngine)
            {
            StatusMessage = "Loading PCmover service on new";

            LoadPcmoverResultInfo result = await newEngine.LoadPcmoverServiceAsync();
            if (result.Result != LoadPcmoverResult.Success)
                {
                return $"Could not load PCmover service on new: {result}";
                }

            return null;
            }


        public void Close()
            {
            // Sends the view model its window-closing command, unlike Dispose, which closes it
            // directly.
            _pcmoverBootstrapper?.UiVm?.OnWindowClosingCommand();
            }

        public void Dispose()
            {
            // Closes the UI with false, then clears Engine, which also detaches the monitor
            // handler.
            _pcmoverBootstrapper?.UiVm?.Close(false);
            Engine = null;
            GC.SuppressFinalize(this);
            }
        }
    }
