/*
 * Drives the transfer-configuration page. It reacts to selected-computer and policy-selected
 * events, orders the chosen machines into old and new, and copies user, email and serial number
 * from a loaded policy while the override is off. usingDefaultPolicy records whether the policy
 * path came from the selection's default, and that decides whether the credentials are wiped on
 * reset. Creating a transfer confirms any pending reboots, makes sure a policy exists, publishes a
 * launch request, then hides and clears the page. A license query fetches XML from a validation
 * server and shows its counts in a dialog.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Elretra.Pcmover.Contracts;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;
using PCmover.Infrastructure;
using PCmover.Tools;
using TransferManager.ConfigureTransfer.Properties;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;
using System.Threading.Tasks;
using System.Net.Http;
using Unity;
using Elretra.Tools.Popups;
using Elretra.Tools.Popups.PopupEvents;
using System.Xml;
using System.Net;
using Elretra.Tools.Helpers;
using Elretra.PcmoverLoad.Contracts;

namespace TransferManager.ConfigureTransfer.ViewModels
{
    /// <summary>
    /// Turns loader info into MachineAge, so the old/new ordering in the selection handler uses
    /// MachineAge's own comparison of creation time and Windows version.
    /// </summary>
    public static class LoaderInfoExtensions
    {
        public static bool IsOlderThan(this LoaderInfo thisMachine, LoaderInfo otherMachine)
        {
            var thisAge = thisMachine.ToMachineAge();
            var otherAge = otherMachine.ToMachineAge();

            return thisAge.IsOlderThan(otherAge);
        }

        /// <summary>
        /// Only CreationTime and WindowsVersion are carried over, so no other loader field affects
        /// the age comparison.
        /// </summary>
        public static MachineAge ToMachineAge(this LoaderInfo machineInfo)
        {
            return new MachineAge { Age = machineInfo.CreationTime, WindowsVersion = machineInfo.WindowsVersion };
        }
    }

    public class ConfigureTransferViewModel : BindableBase
    {
        #region Property Members

        private readonly IEventAggregator    _eventAggregator;
        private readonly IUnityContainer     _container;
        /// <summary>
        /// Holds the policy last loaded, either picked by the user or taken from the selection's
        /// default. ResetPage sets it to null, and OnCreateTransferCommand reloads it from
        /// PolicyPath when it is null.
        /// </summary>
        private          DefaultPolicy       _policy;
        /// <summary>
        /// True when PolicyPath came from the selection's DefaultPolicyPath. When it is false and a
        /// path is set, the credentials came from a picked policy and are cleared on deselect or
        /// launch.
        /// </summary>
        private          bool                usingDefaultPolicy;
        private          int                 _numComputersSelected;
        private          PcmMonitor          _oldMon;
        private          PcmMonitor          _newMon;
        private          string              _policyPath;
        private          string              _policyFile;
        private          string              _User;
        private          string              _Email;
        /// <summary>
        /// Starts empty, so NoSerialNumber and the command checks see no number until one is
        /// entered or loaded.
        /// </summary>
        private          string              _serialNumber = string.Empty;
        private          string              _SNDisplay    = string.Empty;
        private          bool                _IsSerialNumberPopupOpen;
        private          bool                _OverridePolicy;
        private          bool                _ShowOverride;
        private          bool                _NoSerialNumber;

        #endregion

        #region Public Properties

        public int NumComputersSelected
        {
            get { return _numComputersSelected; }
            private set
            {
                // The visibilities and the create command depend on the count, so they are
                // re-raised only when SetProperty reports an actual change.
                if (SetProperty(ref _numComputersSelected, value))
                {
                    RaisePropertyChanged(nameof(TransferVisibility));
                    RaisePropertyChanged(nameof(OneMachineVisibility));
                    RaisePropertyChanged(nameof(TwoMachineVisibility));
                    RaisePropertyChanged(nameof(TooManyMachineVisibility));
                    OnCreateTransfer.RaiseCanExecuteChanged();
                }
            }
        }
        
        /// <summary>
        /// Example: one or two machines show the transfer panel, three or more collapse it and show
        /// TooManyMachineVisibility, and zero shows none of them.
        /// </summary>
        public Visibility TransferVisibility =>
            (NumComputersSelected == 1 || NumComputersSelected == 2) ?
                Visibility.Visible : Visibility.Collapsed;

        public Visibility OneMachineVisibility =>
            (NumComputersSelected == 1) ?
                Visibility.Visible : Visibility.Collapsed;

        public Visibility TwoMachineVisibility =>
            (NumComputersSelected == 2) ?
                Visibility.Visible : Visibility.Collapsed;

        public Visibility TooManyMachineVisibility =>
            (NumComputersSelected > 2) ?
                Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Null for a one-machine selection, where only NewMon is set.
        /// </summary>
        public PcmMonitor OldMon
        {
            get { return _oldMon; }
            private set { SetProperty(ref _oldMon, value); }
        }

        public PcmMonitor NewMon
        {
            get { return _newMon; }
            private set { SetProperty(ref _newMon, value); }
        }

        public string PolicyPath
        {
            get { return _policyPath; }
            private set
            {
                // The file name is derived on every set. For example, a path ending in \office.pol
                // gives PolicyFile office.pol, and a null path gives a null file name.
                SetProperty(ref _policyPath, value);
                PolicyFile = Path.GetFileName(_policyPath);
            }
        }

        public string PolicyFile
        {
            get { return _policyFile; }
            private set { SetProperty(ref _policyFile, value); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                // Only a real change re-masks the display, recomputes NoSerialNumber and
                // re-queries both commands.
                if (SetProperty(ref _serialNumber, value))
                {
                    // Masking tests IsNullOrWhiteSpace while NoSerialNumber tests IsNullOrEmpty,
                    // so a value of only spaces shows no mask but still counts as a serial number
                    // for creation.
                    SNDisplay = string.IsNullOrWhiteSpace(value) ? string.Empty : "•••••••-••••••-•••";
                    NoSerialNumber = string.IsNullOrEmpty(SerialNumber);
                    OnLicenseInfo.RaiseCanExecuteChanged();
                    OnCreateTransfer.RaiseCanExecuteChanged();
                }
            }
        }

        public string SNDisplay
        {
            get { return _SNDisplay; }
            set { SetProperty(ref _SNDisplay, value); }
        }


        public string User
        {
            get { return _User; }
            set { SetProperty(ref _User, value); }
        }

        public string Email
        {
            get { return _Email; }
            set { SetProperty(ref _Email, value);  }
        }

        public bool IsSerialNumberPopupOpen
        {
            get { return _IsSerialNumberPopupOpen; }
            set { SetProperty(ref _IsSerialNumberPopupOpen, value); }
        }

        public bool OverridePolicy
        {
            get { return _OverridePolicy; }
            set
            {
                // Every set to false re-applies the loaded policy's values through RefreshPage,
                // even if the flag was already false. Setting it true leaves the current fields as
                // they are.
                SetProperty(ref _OverridePolicy, value);
                if(!value)
                {
                    RefreshPage();
                }
            }
        }

        /// <summary>
        /// Set true when a policy is picked or a default policy loads. Set false when the pick is
        /// cleared, the selection empties, a default fails to load or a transfer is launched.
        /// </summary>
        public bool ShowOverride
        {
            get { return _ShowOverride; }
            private set { SetProperty(ref _ShowOverride, value); }
        }

        /// <summary>
        /// Blocks OnCreateTransfer while true. It is kept in step with SerialNumber by that setter,
        /// RefreshPage and ResetPage, and is set explicitly when credentials are wiped.
        /// </summary>
        public bool NoSerialNumber
        {
            get { return _NoSerialNumber; }
            private set { SetProperty(ref _NoSerialNumber, value); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// This constructor creates no commands and subscribes to nothing, so command properties
        /// stay null when it is used.
        /// </summary>
        [Obsolete("For design purposes only")]
        // Design/Test time constructor
        public ConfigureTransferViewModel()
        {
        }

        public ConfigureTransferViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _container       = container;

            OnCreateTransfer        = new DelegateCommand(OnCreateTransferCommand, CanOnCreateTransferCommand );
            OnSwap                  = new DelegateCommand(OnSwapCommand);
            OnLicenseInfo           = new DelegateCommand(OnLicenseInfoCommand, CanOnLicenseInfoCommand);
            OnSerialNumberChanged   = new DelegateCommand<string>(OnSerialNumberChangedCommand, CanOnSerialNumberChangedCommand);
            OnSerialNumberCancelled = new DelegateCommand(OnSerialNumberCancelledCommand);
            SelectPolicy            = new DelegateCommand(SelectPolicyCommand);

            // Both handlers set bound properties and raise command notifications, so they are
            // marshalled to the UI thread.
            _eventAggregator.GetEvent<SelectedComputersChanged>().Subscribe(OnSelectedComputersChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<PolicySelected>().Subscribe(OnPolicySelected, ThreadOption.UIThread);

            // ResetPage calls RaiseCanExecuteChanged on the commands, so it must run after they
            // are created above.
            ResetPage();
        }

        /// <summary>
        /// A non-null payload loads the picked file. A null payload means the pick was cleared, so
        /// the path, override choice and credentials are dropped and the override is forced on.
        /// </summary>
        private void OnPolicySelected(PolicyFileName policyName)
        {
            if (policyName != null)
            {
                PolicyPath = policyName.FilePath;
                // The picked policy replaces any default policy. usingDefaultPolicy is cleared
                // below so that later resets know these credentials came from a picked file.
                _policy = DefaultPolicy.Load(policyName.FilePath);

                ShowOverride = true;
                // Setting this to false runs RefreshPage through the setter, which copies the new
                // policy's name, email and serial number into the fields.
                OverridePolicy = false;
                usingDefaultPolicy = false;

                RefreshPage();
            }
            else
            {
                PolicyPath = null;
                ShowOverride = false;
                OverridePolicy = true;

                User = string.Empty;
                Email = string.Empty;
                SerialNumber = string.Empty;
                NoSerialNumber = true;
            }
        }

        /// <summary>
        /// Handles zero, one, two or more selected monitors. With more than two, OldMon and NewMon
        /// keep their earlier values and only the count changes, which shows the too-many state and
        /// disables creation.
        /// </summary>
        private void OnSelectedComputersChanged(SelectedComputersInfo selectedComputers)
        {
            // A null monitor list counts as zero selected.
            int numComputersSelected = (selectedComputers.Monitors == null) ? 0 : selectedComputers.Monitors.Count;

            // Check if no computers are selected
            if (numComputersSelected == 0)
            {
                // Credentials are wiped only when they came from a picked policy. Values from a
                // default policy, or typed with no policy path set, are kept.
                if(!string.IsNullOrEmpty(PolicyPath) && !usingDefaultPolicy)
                {
                    User = string.Empty;
                    Email = string.Empty;
                    SerialNumber = string.Empty;
                    NoSerialNumber = true;
                }

                // Clearing the path makes the next non-empty selection load the selection's
                // default policy again.
                PolicyPath = null;
                ShowOverride = false;
                OverridePolicy = true;

                ResetPage();
                _eventAggregator.GetEvent<ShowTransferConfiguration>().Publish(false);
                return;
            }

            _eventAggregator.GetEvent<ShowTransferConfiguration>().Publish(true);

            // Check if one computer is selected
            if (numComputersSelected == 1)
            {
                // A single machine is treated as the new machine, with no old one.
                OldMon = null;
                NewMon = selectedComputers.Monitors[0];
            }
            
            // Check if two computers are selected
            else if (numComputersSelected == 2)
            {
                PcmMonitor mon1     = selectedComputers.Monitors[0];
                PcmMonitor mon2     = selectedComputers.Monitors[1];

                // If the same ones are selected, no changes need to be made
                if (!(mon1 == OldMon && mon2 == NewMon ||
                      mon2 == OldMon && mon1 == NewMon))
                {
                    // If either machine lacks loader info, the first monitor in the list is taken
                    // as the old machine.
                    bool machine1IsOlder = true;

                    LoaderInfo info1 = mon1.ThisMachineInfo;
                    LoaderInfo info2 = mon2.ThisMachineInfo;

                    if (info1 != null && info2 != null)
                    {
                        // If info1 compares older through MachineAge, mon1 becomes OldMon and mon2
                        // becomes NewMon; otherwise they are reversed.
                        machine1IsOlder = info1.IsOlderThan(info2);
                    }

                    if (machine1IsOlder)
                    {
                        OldMon = mon1;
                        NewMon = mon2;
                    }
                    else
                    {
                        OldMon = mon2;
                        NewMon = mon1;
                    }
                }
            }

            // Only a selection with no policy path yet picks up the default. A path picked
            // earlier, or set by a prior selection, is kept.
            if(PolicyPath == null)
            {
                PolicyPath = selectedComputers.DefaultPolicyPath;
                _policy = DefaultPolicy.Load(PolicyPath);

                // When Load yields null, the override stays on and its choice is hidden, so
                // RefreshPage copies nothing.
                if(_policy != null)
                {
                    usingDefaultPolicy = true;
                    ShowOverride = true;
                    OverridePolicy = false;
                }
                else
                {
                    ShowOverride = false;
                    OverridePolicy = true;
                }

                RefreshPage();
            }
            // A path already set keeps its origin: usingDefaultPolicy tells whether it came from
            // the selection's default policy or from one the user picked.

            NumComputersSelected = numComputersSelected;
        }
        #endregion

        #region Commands

        // Command to create the transfer
        public DelegateCommand OnCreateTransfer { get; private set; }

        /// <summary>
        /// Needs exactly one or two machines and a non-empty serial number. Three or more machines
        /// disable creation.
        /// </summary>
        private bool CanOnCreateTransferCommand()
        {
            return ((NumComputersSelected == 1 || NumComputersSelected == 2) && !NoSerialNumber);
        }

        /// <summary>
        /// This is async void as a command handler. A failed load is caught and shown, and every
        /// return before the publish leaves the selection and fields as they are.
        /// </summary>
        private async void OnCreateTransferCommand()
        {
            // The old machine is checked before the new one. Any answer but Yes on either prompt
            // cancels before anything is published.
            if (!await CheckReboot(OldMon)) return;
            if (!await CheckReboot(NewMon)) return;

            // _policy is null after ResetPage or when nothing loaded. It is reloaded from
            // PolicyPath, and if that yields nothing, a new policy of DefaultPolicyType is built
            // so a transfer can start without a policy file.
            if (_policy == null)
            {
                try
                {
                    _policy = DefaultPolicy.Load(PolicyPath);

                    if (_policy == null)
                    {
                        _policy = new DefaultPolicy(DefaultPolicy.DefaultPolicyType);
                    }
                }
                catch (Exception ex)
                {
                    await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, ex.Message, Resources.ERROR, MBType.OK);
                    return;
                }
            }

            if (_policy == null)
            {
                string msg = string.Format(Resources.ERROR_PolicyLoadError, PolicyPath);
                await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, msg, Resources.ERROR, MBType.OK);
                return;
            }

            // Set on every launch, whatever the loaded policy held.
            _policy.enginePolicy.UserMap.DeferUser = "Never";

            LaunchTransferRequestInfo launchTransferRequestInfo;

            // SerialNumber fills both SerialNumber and ValidationCode of the authorization data.
            launchTransferRequestInfo = new LaunchTransferRequestInfo
            {
                Machines = new TransferMonitors(OldMon, NewMon),

                PolicyInfo = new PolicyInfo
                {
                    Policy = _policy,
                    PolicyPath = PolicyPath
                },

                AuthInfo = new AuthorizationRequestData
                {
                    SerialNumber = SerialNumber,
                    ValidationCode = SerialNumber,
                    User = User,
                    Email = Email
                }
            };
            

            // Publishing hands the transfer to the request's subscribers. The page is then hidden
            // and cleared the same way as when all computers are deselected.
            _eventAggregator.GetEvent<LaunchTransferRequest>().Publish(launchTransferRequestInfo);
            _eventAggregator.GetEvent<ShowTransferConfiguration>().Publish(false);

            if (!string.IsNullOrEmpty(PolicyPath) && !usingDefaultPolicy)
            {
                User = string.Empty;
                Email = string.Empty;
                SerialNumber = string.Empty;
                NoSerialNumber = true;
            }

            PolicyPath = null;
            OverridePolicy = true;
            ShowOverride = false;
            ResetPage();
        }

        /// <summary>
        /// Returns true when there is no monitor, no reboot is pending, or the user answers Yes.
        /// Any other dialog result returns false.
        /// </summary>
        private async Task<bool> CheckReboot(PcmMonitor mon)
        {
            if (mon == null)
                return true;

            if (!mon.RebootRequired)
                return true;

            string msg = string.Format(Resources.RebootWarning, mon.DisplayName);
            var result = await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, msg, Resources.WARNING, MBType.YesNo, MessageBoxImage.Exclamation);

            return result == MessageBoxResult.Yes;
        }

        public DelegateCommand SelectPolicy { get; private set; }

        /// <summary>
        /// Publishes the current path, which may be null. A chosen file arrives later through the
        /// PolicySelected event handled by OnPolicySelected.
        /// </summary>
        private void SelectPolicyCommand()
        {
            _eventAggregator.GetEvent<PolicyRequested>().Publish(PolicyPath);
        }

        public DelegateCommand OnSwap { get; private set; }

        /// <summary>
        /// Swaps the old and new machines. When CompareWindowsVersion of old against new is
        /// negative, a Yes/No warning comes first and No cancels the swap.
        /// </summary>
        private async void OnSwapCommand()
        {
            // Check Windows version of old and new machines.
            try
            {
                // A missing monitor or missing loader info throws here. The catch below swallows
                // it, and the swap still runs.
                Version oldMachineVersion = OldMon.ThisMachineInfo.WindowsVersion;
                Version newMachineVersion = NewMon.ThisMachineInfo.WindowsVersion;

                if(MachineAge.CompareWindowsVersion(oldMachineVersion, newMachineVersion) < 0)
                {
                    // The message receives the new version first, then the old version.
                    string msg = string.Format(Resources.OSVersionWarning, newMachineVersion, oldMachineVersion);

                    var result = await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, msg, Resources.WARNING, MBType.YesNo, MessageBoxImage.Exclamation);

                    if(result == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }
            catch
            { /* Ignore any exceptions because they really shouldn't happen */ }

            var monTemp = NewMon;
            NewMon = OldMon;
            OldMon = monTemp;
        }

        // Command for license info
        public DelegateCommand OnLicenseInfo { get; private set; }

        /// <summary>
        /// Enabled for any serial number that is not null, empty or whitespace.
        /// </summary>
        private bool CanOnLicenseInfoCommand()
        {
            return !string.IsNullOrWhiteSpace(SerialNumber);
        }

        /// <summary>
        /// Queries the validation server with the serial number. It shows the license and used
        /// counts, plus end date and type when present, and reports any failure in an error dialog.
        /// </summary>
        private async void OnLicenseInfoCommand()
        {
            try
            {
                var xDoc = new XmlDocument();

                // The response must be XML whose TagsSp/Key element holds Licenses, Used, EndDate
                // and Type children.
                string result = await LoadXElementAsync($"{Resources.URL_ValidationServer}/reg/QuerySn.php?key={SerialNumber}");

                xDoc.LoadXml(result);

                // A missing element makes the XmlNode indexer return null, and reading InnerText
                // then throws NullReferenceException, which the first catch turns into the
                // no-information message.
                string licenses = xDoc["TagsSp"]["Key"]["Licenses"].InnerText;
                string used = xDoc["TagsSp"]["Key"]["Used"].InnerText;
                string endDate = xDoc["TagsSp"]["Key"]["EndDate"].InnerText;
                string type = string.Empty;

                // Type is parsed as a 16-bit integer and cast to ValidateType. A non-numeric value
                // throws FormatException, which the general catch shows as its message.
                var versionType = (ValidateType)Convert.ToInt16(xDoc["TagsSp"]["Key"]["Type"].InnerText);
                type = versionType.ToString();

                string response = $"{Environment.NewLine}{Resources.Licenses} {licenses}{Environment.NewLine}{Resources.Used} {used}";

                // Only display if the serial number has an expiration date.
                if (!endDate.StartsWith("0"))
                {
                    response += $"{Environment.NewLine}{Resources.EndDate} {endDate}";
                }

                if (!string.IsNullOrWhiteSpace(type))
                {
                    response += $"{Environment.NewLine}{Resources.Type} {type}";
                }

                response += Environment.NewLine;

                await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, response, Resources.InfoCaption, MBType.OK);
            }
            catch (NullReferenceException)
            {
                await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, Resources.NoSerialNumberInfo, Resources.ERROR, MBType.OK);
            }
            catch (Exception ex)
            {
                await WPFMessageBox.ShowDialogAsync(_container, _eventAggregator, ex.Message, Resources.ERROR, MBType.OK);
            }
        }


        public DelegateCommand<string> OnSerialNumberChanged { get; private set; }

        private bool CanOnSerialNumberChangedCommand(string sn)
        {
            return true;
        }

        /// <summary>
        /// Routing the value through the SerialNumber setter masks it and re-queries the commands
        /// before the popup closes.
        /// </summary>
        private void OnSerialNumberChangedCommand(string sn)
        {
            SerialNumber = sn;
            IsSerialNumberPopupOpen = false;
        }

        public DelegateCommand OnSerialNumberCancelled { get; private set; }

        private void OnSerialNumberCancelledCommand()
        {
            // Closes the popup without touching the serial number.
            IsSerialNumberPopupOpen = false;
        }

        /// <summary>
        /// The dialog starts in the folder of the current policy path. An empty path becomes null,
        /// so GetDirectoryName returns null and the dialog uses its default folder.
        /// </summary>
        private OpenFileDialog CreatePolicyFileDialog(string title)
        {
            string strInitialFolder = _policyPath;
            if (strInitialFolder.Length == 0)
                strInitialFolder = null;

            return new OpenFileDialog
            {
                RestoreDirectory = true,
                InitialDirectory = Path.GetDirectoryName(strInitialFolder),
                DefaultExt = ".pol",
                Filter = "Policy Files (*.pol)|*.pol",
                Title = title
            };
        }

        #endregion

        // Set controls based on the policy's values
        public void RefreshPage()
        {
            // Copies values only while a policy is loaded and the override is off; otherwise the
            // current field values remain.
            if(_policy != null && !OverridePolicy)
            {
                User = _policy.enginePolicy.Registration.Name;
                Email = _policy.enginePolicy.Registration.Email;
                // The stored serial number is decrypted with the policy's UseFips flag.
                SerialNumber = Encryptor.Decrypt(_policy.enginePolicy.Registration.SerialNumber.Value, _policy.enginePolicy.UseFips);
                NoSerialNumber = string.IsNullOrEmpty(SerialNumber);
                OnCreateTransfer.RaiseCanExecuteChanged();
                OnLicenseInfo.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Drops the loaded policy but keeps User, Email and SerialNumber, so a later create
        /// reloads the policy from PolicyPath.
        /// </summary>
        public void ResetPage()
        {
            _policy = null;
            // Recomputed here because the SerialNumber setter updates the flag only when the value
            // changes.
            NoSerialNumber = string.IsNullOrEmpty(SerialNumber);
            OnCreateTransfer.RaiseCanExecuteChanged();
            OnLicenseInfo.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Creates and disposes an HttpClient for each call and returns the raw response body as a
        /// string.
        /// </summary>
        private static async Task<string> LoadXElementAsync(string uri)
        {
            using (HttpClient client = new HttpClient())
            {
                var uriUriString = new Uri(uri);

                // Sets TLS 1.2 as the process-wide protocol and turns off Expect: 100-continue for
                // this host before the GET.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.FindServicePoint(uriUriString).Expect100Continue = false;
                return await client.GetStringAsync(uriUriString);
            }
        }
    }
}
