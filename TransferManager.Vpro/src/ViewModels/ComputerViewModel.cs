using IntelEMA;
using System;
using System.Collections.ObjectModel;
using Elretra.Tools.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TransferManager.Infrastructure.UiEvents;
using PCmover.Infrastructure;
using TransferManager.Vpro.Properties;
using TransferManager.Infrastructure;

namespace TransferManager.Vpro.ViewModels
{
    /// <summary>
    /// One row of the computer list: power and install state for a single managed endpoint plus the
    /// commands that act on it.
    /// </summary>
    public class ComputerViewModel : BindableBase
    {

        private readonly IEventAggregator eventAggregator;
        private string _DisplayName;
        private string _GroupName;
        private string _PowerState;
        private int _PowerStateIndex;
        private string _CurrentInstallState;
        private bool _IsInstallable;
        private bool _IsCheckable;
        private bool _IsChangeable;
        private EndpointData _EndPointData;
        private int _PowerIndex;
        private bool _IsScriptable;

        #region Trace
        public LlTraceSource Ts { get; }
        #endregion

        #region ctor(s)
        /// <summary>
        /// Marked as an error so only the designer can call it; it has no event aggregator or trace
        /// source, so the commands would fail.
        /// </summary>
        [Obsolete("Constructor designed for design mode only", true)]
        public ComputerViewModel()
        {
            this.DisplayName = "WORKSTATION01";
            this.PowerState = "On";
            this.CurrentInstallState = "Not Installed";
            this.IsInstallable = false;
            this.IsChangeable = true;
            this.IsCheckable = true;

        }

        public ComputerViewModel(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            this.eventAggregator = eventAggregator;
            Ts = ts;
            this.InstallCommand = new DelegateCommand(this.InstallCommandExecute);
            this.InstallCheck = new DelegateCommand(this.InstallCheckExecute);
            this.ScriptCommand = new DelegateCommand(this.ScriptCommandExecute);
            this.DisplayName = "";
            this.PowerState = Resources.PSonpluggedin;
            this.CurrentInstallState = Resources.InstallStateNotInstalled;
            this.IsInstallable = false;
            this.IsChangeable = true;
            this.IsScriptable = false;

            // Order matters: PowerChange maps the selected index to an action, and index 0 is the
            // neutral "change" entry that does nothing.
            this.PowerOptions.Add(Resources.POChange);
            this.PowerOptions.Add(Resources.POPowerOn);
            this.PowerOptions.Add(Resources.POReboot);
            this.PowerOptions.Add(Resources.POHibernate);
            this.PowerOptions.Add(Resources.POPowerOff);


        }
        #endregion

        #region Properties
        public string DisplayName
        {
            get => _DisplayName;
            set => SetProperty(ref _DisplayName, value);
        }

        public string GroupName
        {
            get => _GroupName;
            set => SetProperty(ref _GroupName, value);
        }

        public string PowerState
        {
            get => _PowerState;
            set => SetProperty(ref _PowerState, value);
        }

        public int PowerStateIndex
        {
            get => _PowerStateIndex;
            set
            {
                // Setting the index also updates the displayed text, so the two always agree.
                SetProperty(ref _PowerStateIndex, value);
                this.PowerState = this.PowerStateToString(value);
            }
        }


        public string CurrentInstallState
        {
            get => _CurrentInstallState;
            set => SetProperty(ref _CurrentInstallState, value);
        }

        public bool IsInstallable
        {
            get => _IsInstallable;
            set => SetProperty(ref _IsInstallable, value);
        }

        public bool IsCheckable
        {
            get => _IsCheckable;
            set => SetProperty(ref _IsCheckable, value);
        }

        public bool IsChangeable
        {
            get => _IsChangeable;
            set => SetProperty(ref _IsChangeable, value);
        }

        public EndpointData EndPointData
        {
            get => _EndPointData;
            set => SetProperty(ref _EndPointData, value);
        }

        private ObservableCollection<string> _PowerOptions = new ObservableCollection<string>();

        public ObservableCollection<string> PowerOptions
        {
            get => _PowerOptions;
            set => SetProperty(ref _PowerOptions, value);
        }

        public int PowerIndex
        {
            get => _PowerIndex;
            set
            {
                SetProperty(ref _PowerIndex, value);
                // Selecting any entry fires a power action straight away; setting it back to 0 is
                // the only way to change it without acting.
                this.PowerChange();
            }
        }

        public bool IsScriptable
        {
            get => _IsScriptable;
            set => SetProperty(ref _IsScriptable, value);
        }

        #endregion
        #region Powerstate handling

        public string PowerStateToString(int? powerState)
        {
            if (!powerState.HasValue)
            {
                // A missing value is treated as 10, which is outside 0 to 5 and so shows as
                // unknown.
                powerState = 10;
            }

            if (powerState.HasValue)
            {
                switch (powerState.GetValueOrDefault())
                {
                    case 0:
                        return Resources.PSonpluggedin;
                    case 1:
                        return Resources.PSonbattery;
                    case 2:
                        return Resources.PSoffpluggedin;
                    case 3:
                        return Resources.PSoffbattery;
                    case 4:
                        return Resources.PSsleeping;
                    case 5:
                        return Resources.PSHibernating;
                    default:
                        break;
                }
            }
            return Resources.PSUnknown;
        }
        #endregion

        #region IntelCommands ...

        public DelegateCommand InstallCommand { get; set; }

        private async void InstallCommandExecute()
        {
            this.CurrentInstallState = Resources.InstallStateInstalling;
            try
            {
                // The continuation's own task is not awaited, and it runs whatever the install
                // call's outcome: a failed install is logged here and still runs the state check.
                await EMAdata.emapi.InstallPCmoverAsync(this.EndPointData).ContinueWith(async x =>
                {
                    if (x.IsFaulted)
                        Ts.TraceException(x.Exception, "InstallCommandExecute");

                    InstallState state;
                    try
                    {
                        state = await EMAdata.emapi.GetInstallStateAsync(this.EndPointData);
                    }
                    catch (Exception ex)
                    {
                        state = InstallState.ERROR;
                        Ts.TraceException(ex, "InstallCommandExecute");
                    }
                    // This is set from the continuation's thread, not necessarily the UI thread.
                    this.CurrentInstallState = VproViewModel.InstallStateToString(state);
                    if (state == InstallState.INSTALLED)
                    {
                        this.IsInstallable = false;
                    }
                });
            }
            catch (Exception)
            {
                this.CurrentInstallState = Resources.InstallStateError;
            }

        }

        public DelegateCommand InstallCheck { get; set; }

        private async void InstallCheckExecute()
        {

            this.CurrentInstallState = Resources.InstallStateChecking;
            InstallState state;
            try
            {
                state = await EMAdata.emapi.GetInstallStateAsync(this.EndPointData);
                
            }
            catch(Exception ex)
            {
                Ts.TraceException(ex, "InstallCheckExecute");
                state = InstallState.ERROR;
            }
            this.CurrentInstallState = VproViewModel.InstallStateToString(state);
            // Check stays enabled only while the state is unknown, and Install is enabled only
            // when the agent is known to be uninstalled.
            this.IsCheckable = state == InstallState.UNKNOWN;
            this.IsInstallable = state == InstallState.UNINSTALLED;
            try
            {
                // -1 means the endpoint has no script instance, and the script button stays disabled.
                int scriptID = await EMAdata.emapi.DoGetScriptInstanceAsync(this.EndPointData);
                if(scriptID != -1)
                {
                    ScriptInterpreter si = await EMAdata.emapi.doScriptCreateInterpreterAsync(this.EndPointData, scriptID);
                    this.IsScriptable = true;
                    ScriptData sd = new ScriptData();
                    sd.computerID = this.EndPointData.EndpointId;
                    sd.scriptID = scriptID;
                    sd.interpeterID = si.InterpreterID;
                    sd.eventID = si.EventID;
                    // Other modules get the script and interpreter IDs through this event, so the
                    // script screen can attach to this computer.
                    eventAggregator.GetEvent<SetScriptData>().Publish(sd);
                }
            }
            catch (Exception ex)
            {
                // A failed call leaves the script button disabled.
                Ts.TraceException(ex, "InstallCheckExecute");
            }
        }
        public DelegateCommand ScriptCommand { get; set; }

        private void ScriptCommandExecute()
        {
            eventAggregator.GetEvent<ShowScriptScreen>().Publish(true);
        }
        #endregion

        #region PowerActions

        private async void PowerChange()
        {
            // List index to power action: 1→1 on, 2→4 reboot, 3→5 hibernate, 4→7 off. Any other
            // index sends nothing.
            int action = 0;
            switch (this.PowerIndex)
            {
                case 0:
                    return;
                case 1:
                    action = 1;
                    break;
                case 2:
                    action = 4;
                    break;
                case 3:
                    action = 5;
                    break;
                case 4:
                    action = 7;
                    break;
                default:
                    return;
            }

            PowerData powerData = new PowerData()
            {
                powerIndex = action,
                computerID = this.EndPointData.EndpointId
            };

            #region Power execution

            this.PowerState = Resources.PSChecking;
            int success;
            try
            {
                success = await EMAdata.emapi.DoPowerAsync(this.EndPointData, (PowerOptionsEnum)powerData.powerIndex);
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, "PowerChange");
                success = 2;
            }
            // 1 is success and 2 is failure, as is a failed call. Any other result leaves
            // "checking" showing.
            if (success == 1)
            {
                // Power-on and reboot leave the machine running, so its install state is read
                // again; the other actions are shown as off.
                if ((powerData.powerIndex == 1) || (powerData.powerIndex == 4))
                {
                    this.PowerState = Resources.PSonpluggedin;

                    InstallState state;
                    try
                    {
                        state = await EMAdata.emapi.GetInstallStateAsync(this.EndPointData);
                    }
                    catch (Exception ex)
                    {
                        Ts.TraceException(ex, "PowerChange");
                        state = InstallState.ERROR;
                    }
                    this.CurrentInstallState = VproViewModel.InstallStateToString(state);
                }
                else
                {
                    this.PowerState = Resources.PSoffpluggedin;
                }
            }
            else if (success == 2)
            {
                this.PowerState = Resources.PSFailed;
            }
            #endregion
        }
        #endregion

    }
}
