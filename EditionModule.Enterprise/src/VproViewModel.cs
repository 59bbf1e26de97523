/*
 * Drives the vPro popup. It holds the endpoint list the user picks from, a separate list filled by
 * AMT scans, the EMA connection settings, and open flags for the settings, AMT and change-state
 * sub-popups. Commands from the view change those flags and lists. Several setters re-raise
 * CanExecuteChanged, so Close is blocked while the settings or AMT popup is open, and EMA actions
 * are blocked while ScanningEMA is true. The popup ends through OnClose, which hides it and
 * completes the caller's SelectedMachineTcs with the chosen machine or null.
 */
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Popups;
using PCmover.Infrastructure;
using Prism.Commands;
using IntelEMA;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace EditionModule.Enterprise
{
    public class VProViewModel : PopupViewModelBase
    {
        /// <summary>
        /// Shared with whoever opened the popup; its SelectedMachineTcs carries the result back.
        /// </summary>
        private readonly VProPopupData _data;
        private readonly EMAdata emaData;
        private readonly Random _MockRandom = new Random();

        public VProViewModel(VProPopupData data)
        {
            _data = data;
            // Falls back to a new settings object when none is supplied, so later reads and writes
            // of EMASettings members never hit null.
            EMASettings = data.EMASettings ?? new EnginePolicy.ConnectionPolicy.EMA();
            PopupData.Animation = PopupAnimation.Scroll;
            PopupData.IsBlackout = true;
            PopupData.UseOverlay = true;
            // Each command has a CanExecute predicate; the setters below call
            // RaiseCanExecuteChanged so bound buttons re-query it.
            OnClose = new DelegateCommand<string>(OnCloseCommand, CanOnCloseCommand);
            OnSaveSettings = new DelegateCommand<object>(OnSaveSettingsCommand, CanOnSaveSettingsCommand);
            CloseAMT = new DelegateCommand<string>(OnCloseAMT, CanOnCloseAMT);
            OpenChangeState = new DelegateCommand<ConnectableEndpoint>(OnOpenChangeState, CanOnOpenChangeState);
            ChangePCmover = new DelegateCommand<ConnectableEndpoint>(OnChangePCmover, CanOnChangePCmover);
            ChangeState = new DelegateCommand<string>(OnChangeState, CanOnChangeState);
            FindEMA = new DelegateCommand(OnFindEMA, CanOnFindEMA);
            Endpoints = new ObservableCollection<ConnectableEndpoint>();
            AMTEndpoints = new ObservableCollection<ConnectableEndpoint>();
            emaData = new EMAdata("PCmover Client");

        }

        ObservableCollection<ConnectableEndpoint> _Endpoints;
        public ObservableCollection<ConnectableEndpoint> Endpoints
        {
            get => _Endpoints;
            set => SetProperty(ref _Endpoints, value);
        }

        ObservableCollection<ConnectableEndpoint> _AMTEndpoints;
        public ObservableCollection<ConnectableEndpoint> AMTEndpoints
        {
            get => _AMTEndpoints;
            set => SetProperty(ref _AMTEndpoints, value);
        }

        bool _IsSettingsPopupOpen;
        public bool IsSettingsPopupOpen
        {
            get => _IsSettingsPopupOpen;
            set
            {
                // Opening the settings popup disables Close and copies ServerURL and Username into
                // ChangedEMASettings. Edits then stay out of EMASettings until saved. The password
                // is not copied; it travels through the PasswordBox instead.
                SetProperty(ref _IsSettingsPopupOpen, value);
                OnClose.RaiseCanExecuteChanged();
                if (_IsSettingsPopupOpen)
                {
                    ChangedEMASettings = new EnginePolicy.ConnectionPolicy.EMA
                    {
                        ServerURL = EMASettings.ServerURL,
                        Username = EMASettings.Username
                    };
                }
            }
        }

        bool _IsChangeStatePopupOpen;
        public bool IsChangeStatePopupOpen
        {
            get => _IsChangeStatePopupOpen;
            set => SetProperty(ref _IsChangeStatePopupOpen, value);
        }

        bool _IsAMTPopupOpen;
        public bool IsAMTPopupOpen
        {
            get => _IsAMTPopupOpen;
            set
            {
                // Re-query Close, which is disabled while this popup is open.
                SetProperty(ref _IsAMTPopupOpen, value);
                OnClose.RaiseCanExecuteChanged();
            }
        }

        ObservableCollection<ConnectableMachine> _Machines;
        public ObservableCollection<ConnectableMachine> Machines
        {
            get => _Machines;
            set => SetProperty(ref _Machines, value);
        }


        ConnectableEndpoint _SelectedEndpoint;
        public ConnectableEndpoint SelectedEndpoint
        {
            get => _SelectedEndpoint;
            set => SetProperty(ref _SelectedEndpoint, value);
        }


        bool _ScanningAMT;
        public bool ScanningAMT
        {
            get => _ScanningAMT;
            set => SetProperty(ref _ScanningAMT, value);
        }

        bool _ScanningEMA;
        public bool ScanningEMA
        {
            get => _ScanningEMA;
            set
            {
                // FindEMA, ChangeState and ChangePCmover all return !ScanningEMA, so they must
                // re-query whenever it flips.
                SetProperty(ref _ScanningEMA, value);
                FindEMA.RaiseCanExecuteChanged();
                ChangeState.RaiseCanExecuteChanged();
                ChangePCmover.RaiseCanExecuteChanged();
            }
        }

        EnginePolicy.ConnectionPolicy.EMA _EMASettings;

        public EnginePolicy.ConnectionPolicy.EMA EMASettings
        {
            get => _EMASettings;
            set => SetProperty(ref _EMASettings, value);
        }

        EnginePolicy.ConnectionPolicy.EMA _ChangedEMASettings;

        public EnginePolicy.ConnectionPolicy.EMA ChangedEMASettings
        {
            get => _ChangedEMASettings;
            set => SetProperty(ref _ChangedEMASettings, value);
        }



        public DelegateCommand<string> OnClose { get; }
        /// <summary>
        /// Blocks closing the main popup while either sub-popup is still open.
        /// </summary>
        private bool CanOnCloseCommand(string arg)
        {
            return !IsSettingsPopupOpen && !IsAMTPopupOpen;
        }
        /// <summary>
        /// With "ok" and a selection, the endpoint must report PCmover Running and power state On,
        /// RSoft or RHard. If either check fails, a message is shown and the popup stays open with
        /// the task unset. Any other argument, or no selection, closes with a null result. For
        /// example, "cancel" leads to SetResult(null).
        /// </summary>
        private void OnCloseCommand(string arg)
        {

            ConnectableMachine connectableMachine = null;

            if (SelectedEndpoint != null && arg == "ok")
            {
                if (SelectedEndpoint.Status != PCmoverStatus.Running)//check if pcmover is running on selected machine
                {
                    MessageBox.Show("PCmover must be running");
                    return;
                }
                if (SelectedEndpoint.State == PowerStateEnum.On || SelectedEndpoint.State == PowerStateEnum.RSoft || SelectedEndpoint.State == PowerStateEnum.RHard)//check if machine is on
                {
                    // Both names come from the endpoint's ComputerName.
                    connectableMachine = new ConnectableMachine()
                    {
                        NetName = SelectedEndpoint?.EndpointData.ComputerName,
                        FriendlyName = SelectedEndpoint?.EndpointData.ComputerName,
                        IsOld = true
                    };
                }
                else
                {
                    MessageBox.Show("Machine must be On");
                    return;
                }

            }
            PopupData.IsOpen = false;
            // SetResult can complete the task only once; a second call throws
            // InvalidOperationException.
            _data.SelectedMachineTcs.SetResult(connectableMachine);
        }

        public DelegateCommand<object> OnSaveSettings { get; }

        private bool CanOnSaveSettingsCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// The argument is expected to be the PasswordBox; a null argument discards the edits and
        /// just closes the popup. A non-null argument that is not a PasswordBox makes the `as` cast
        /// yield null.
        /// </summary>
        private void OnSaveSettingsCommand(object arg)
        {
            if (arg != null)
            {
                var passwordBox = arg as System.Windows.Controls.PasswordBox;
                EMASettings.Password = passwordBox.Password;
                EMASettings.ServerURL = ChangedEMASettings.ServerURL;
                EMASettings.Username = ChangedEMASettings.Username;
            }
            // Going through the setter also re-enables Close.
            IsSettingsPopupOpen = false;
        }

        public DelegateCommand<string> CloseAMT { get; }

        private bool CanOnCloseAMT(string arg)
        {
            return true;
        }

        private void OnCloseAMT(string arg)
        {
            // "scan" starts a scan and leaves the AMT popup open. Any other argument merges the
            // scan results and closes it.
            if (arg == "scan")
            {

                // Not awaited, so the handler returns at once. The scan's own awaits capture the
                // UI context, so its additions to AMTEndpoints run on the UI thread.
                ScanAMTEndpointsAsync().ConfigureAwait(false);
                return;

            }
            else
            {
                foreach (var endpoint in AMTEndpoints)
                {
                    // The check runs against the growing Endpoints list, so duplicate ids within
                    // AMTEndpoints collapse too. For example, scanned ids AMT1, AMT3, AMT1 add
                    // AMT1 and AMT3 only.
                    if (!Endpoints.Any(x => x.EndpointData.EndpointId == endpoint.EndpointData.EndpointId)) // add only if not listed yet
                    {
                        Endpoints.Add(endpoint);
                    }
                }
            }
            IsAMTPopupOpen = false;
        }

        public DelegateCommand<ConnectableEndpoint> OpenChangeState { get; }

        private bool CanOnOpenChangeState(ConnectableEndpoint arg)
        {
            return true;
        }

        private void OnOpenChangeState(ConnectableEndpoint arg)
        {
            // Remembered so the later ChangeState command knows which endpoint to act on.
            SelectedEndpoint = arg;
            IsChangeStatePopupOpen = true;
        }

        public DelegateCommand<string> ChangeState { get; }

        private bool CanOnChangeState(string state)
        {
            return !ScanningEMA;
        }

        private async void OnChangeState(string state)
        {
            // The popup closes first, even when nothing is selected or the state string does not
            // parse.
            IsChangeStatePopupOpen = false;
            if (SelectedEndpoint == null)
            {
                return;
            }

            // Parses by enum member name, case-sensitively; numeric strings also parse, and
            // anything else is ignored.
            if (Enum.TryParse(state, out ChangePowerState requestedState))
            {

                await ChangePowerStateAsync(requestedState);
            }
        }

        public DelegateCommand<ConnectableEndpoint> ChangePCmover { get; }

        private bool CanOnChangePCmover(ConnectableEndpoint arg)
        {
            return !ScanningEMA;
        }

        private async void OnChangePCmover(ConnectableEndpoint arg)
        {
            await ChangePCmoverAsync(arg);
        }

        public DelegateCommand FindEMA { get; }
        private bool CanOnFindEMA()
        {
            return !ScanningEMA;
        }
        private void OnFindEMA()
        {
            // Started without awaiting, like the AMT scan.
            FindEMAEndpointsAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// Adds four endpoints one at a time, with a 500 to 1999 ms pause after each, while
        /// ScanningAMT is true. Names run from AMTWAWKS222 to AMTWAWKS99998 and PowerState from 0
        /// to 6. Ids come from only AMT0 to AMT5, so repeats are possible. AMTEndpoints is never
        /// cleared here, so repeated scans accumulate.
        /// </summary>
        private async Task ScanAMTEndpointsAsync()
        {
            ScanningAMT = true;
            for (int i = 0; i < 4; i++)
            {
                ConnectableEndpoint endpoint = new ConnectableEndpoint(new EndpointData()
                {
                    ComputerName = $"AMTWAWKS{_MockRandom.Next(222, 99999)}",
                    PowerState = _MockRandom.Next(0, 7),
                    EndpointId = $"AMT{_MockRandom.Next(0, 6)}"
                });

                // Next(0, 3) yields 0, 1 or 2, cast directly to PCmoverStatus.
                endpoint.Status = (PCmoverStatus)_MockRandom.Next(0, 3);
                AMTEndpoints.Add(endpoint);
                await Task.Delay(_MockRandom.Next(500, 2000));
            }
            ScanningAMT = false;

        }

        private async Task FindEMAEndpointsAsync()
        {
           

        }
        private async Task UpdateStatus(ConnectableEndpoint endpoint)
        {
        }


        private async Task ChangePowerStateAsync(ChangePowerState requestedState)
        {
           
        }
        private async Task ChangePCmoverAsync(ConnectableEndpoint arg)
        {
           
        }

    }
}
