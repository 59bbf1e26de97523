/*
 * Tracks the main window's state: which lists, regions and popups are visible, how wide the side
 * column is, which tab is selected, and the closing and policy-selection flows. The constructor
 * subscribes to event-aggregator events that drive most of this state. It then decides through
 * ShouldAuthenticate whether a domain logon must come first; without one it publishes
 * IsAuthenticated itself, which reaches OnSendComputerList. Policy files are found by scanning the
 * folders listed in the per-user PolicyPath environment variable, which the constructor seeds with
 * the local data folder. The policy popup publishes PolicySelected with the chosen file or with
 * null. Closing asks about active transfers, disposes the transfer and monitor collections, stops
 * discovery and shuts the application down.
 */
#region using

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Linq;
using System.Reflection;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.IO;

using Prism.Events;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

using Unity;

using Elretra.Tools.Popups;
using PopupEvents = Elretra.Tools.Popups.PopupEvents;

using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.ControlTransfer;
using TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.PcmMonitors.Transfers;
using TransferManager.Views;

using Microsoft.Win32;

using TransferManager.ControlTransfer.Views;
using TransferManager.ControlTransfer.ViewModels;

using PCmover.Infrastructure;

#endregion

namespace TransferManager.ViewModels
{
    /// <summary>
    /// Main View Model class for the Main UI Window
    /// </summary>
    public class MainWindowViewModel : PopupContainerViewModelBase
    {
        #region Variables

        /// <summary>
        /// Read in the constructor and the callbacks; UseTransferManager, UsePolicyManager and
        /// UseVpro decide which lists and regions appear and whether discovery is stopped on
        /// shutdown.
        /// </summary>
        private readonly ITransferManagerConfiguration config;
        /// <summary>
        /// Assigned in the constructor after the subscriptions but before IsAuthenticated is
        /// published there, because OnSendComputerList, which that event reaches, publishes through
        /// this field.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        // Policy Fields
        private static string _adminGroup = "PCmover Admins";

        //Path to store the logs.
        private readonly String _Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Elretra\PCmover\";

        //Policy
        private static string _policySettingsKeyPath = @"Software\Elretra\TransferManager\Settings";
        /// <summary>
        /// Value name under _policySettingsKeyPath in HKLM that IsDefaultPolicy reads; a non-empty
        /// value counts as a configured default policy.
        /// </summary>
        private static string _defaultPolicyPathValueName = @"DefaultPolicyPath";

        //Properties
        private bool _UsePolicyFile = false;
        /// <summary>
        /// These backing fields are written through SetProperty, so bound views are told of each
        /// change.
        /// </summary>
        private bool _IsTransferListShown;
        private bool _IsPolicyListShown;
        private bool _HideSplitter;
        private bool _ShowServiceListRegion;
        private bool _ShowConfigureTransferRegion;
        private bool _ShowPcmDetailRegion;
        private bool _ShowScriptRegion;
        private Brush _BorderBrush;
        private string _Title;
        private bool _ShowVpro;
        private GridLength _FirstWidth;
        private GridLength _SecondWidth;
        private int _tabIndex;
        private TabItem _tabItem;
        private object _RightTransferTab;
        private bool showReportList;
        private ObservableCollection<Reports> _ReportsList;
        private Reports _CurrentSelectedReport;
        private bool _IsPolicyPopupOpen;
        private ObservableCollection<PolicyFileName> _Files;
        private PolicyFileName _CurrentSelectedFile;
        private PolicyFileName _PolicyName;
        private bool isAboutOpen;
        private string _AppVersion;
        #endregion

        #region Properties

        /// <summary>
        /// Determines whether to use a policy file
        /// </summary>
        public bool UsePolicyFile
        {
            get { return _UsePolicyFile; }
            set { SetProperty(ref _UsePolicyFile, value); }
        }

        /// <summary>
        /// Determines whether to show transfer list
        /// </summary>
        public bool IsTransferListShown
        {
            get { return _IsTransferListShown; }
            private set { SetProperty(ref _IsTransferListShown, value); }
        }

        /// <summary>
        /// Determines whether to show policy list
        /// </summary>
        public bool IsPolicyListShown
        {
            get { return _IsPolicyListShown; }
            private set { SetProperty(ref _IsPolicyListShown, value); }
        }

        /// <summary>
        /// Determines whether to hide the splitter
        /// </summary>
        public bool HideSplitter
        {
            // Computed from the two list flags rather than from _HideSplitter: it is true unless
            // both lists are shown. For example, transfer list shown and policy list hidden gives
            // true.
            get { return !_IsPolicyListShown || !IsTransferListShown; }
            private set { SetProperty(ref _HideSplitter, value); }
        }

        /// <summary>
        /// Determines whether to show service list region
        /// </summary>
        public bool ShowServiceListRegion
        {
            get { return _ShowServiceListRegion; }
            private set { SetProperty(ref _ShowServiceListRegion, value); }
        }

        /// <summary>
        /// Determines whether to show Configure transfer region.
        /// </summary>
        public bool ShowConfigureTransferRegion
        {
            get { return _ShowConfigureTransferRegion; }
            private set
            {
                SetProperty(ref _ShowConfigureTransferRegion, value);
            }
        }

        /// <summary>
        /// Determines whether to show PCM detail region.
        /// </summary>
        public bool ShowPcmDetailRegion
        {
            get { return _ShowPcmDetailRegion; }
            private set
            {
                SetProperty(ref _ShowPcmDetailRegion, value);
            }
        }


        /// <summary>
        /// Determines whether to show script screen.
        /// </summary>
        public bool ShowScriptRegion
        {
            get { return _ShowScriptRegion; }
            private set
            {
                SetProperty(ref _ShowScriptRegion, value);
            }
        }

        /// <summary>
        /// Gets the border color.
        /// </summary>
        public Brush BorderBrush
        {
            get { return _BorderBrush; }
            private set { SetProperty(ref _BorderBrush, value); }
        }

        /// <summary>
        /// Gets the main window title.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            private set { SetProperty(ref _Title, value); }
        }

        /// <summary>
        /// Determines whether to show vPro option or not.
        /// </summary>
        public bool ShowVpro
        {
            get { return _ShowVpro; }
            set { SetProperty(ref _ShowVpro, value); }
        }

        public GridLength FirstWidth
        {
            get { return _FirstWidth; }
            set { SetProperty(ref _FirstWidth, value); }
        }
        public GridLength SecondWidth
        {
            get { return _SecondWidth; }
            set { SetProperty(ref _SecondWidth, value); }
        }

        /// <summary>
        /// Get/Set the TabIndex in the transfer tabs
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                SetProperty(ref _tabIndex, value);
            }
        }
        /// <summary>
        /// Get/Set the selected tab item
        /// </summary>
        public TabItem TabItem
        {
            get
            {
                return _tabItem;
            }
            set
            {
                var prev = _tabItem;
                // SetProperty returns true only when the value actually changes, so selecting the
                // same tab again leaves activity untouched. The old tab is deactivated before the
                // new one is activated.
                if (SetProperty(ref _tabItem, value))
                {
                    SetIsActive(prev, false);
                    SetIsActive(_tabItem, true);
                }
            }
        }

        /// <summary>
        /// Sets IsActive on whichever of the tab's view and view model implements ITabActiveAware.
        /// A null tab, such as the missing previous tab on the first selection, is skipped through
        /// the ?. check, and so is any content that is not a ContentControl.
        /// </summary>
        private void SetIsActive(TabItem tabItem, bool val)
        {
            if (tabItem?.Content is ContentControl cc)
            {
                Prism.Common.MvvmHelpers.ViewAndViewModelAction<ITabActiveAware>(cc.Content, iaa =>
                {
                    iaa.IsActive = val;
                });
            }
        }

        /// <summary>
        /// Gets/Sets the control transfer tab that is to be shown (i.e. 'Transfers').
        /// </summary>
        public object RightTransferTab
        {
            get
            {
                return _RightTransferTab;
            }
            set
            {
                SetProperty(ref _RightTransferTab, value);
                // Expects a PcmoverUiView whose DataContext is a PcmoverUiViewModel; any other
                // object fails the casts. A null value clears the tab without publishing anything.
                if (value != null)
                {
                    string name = ((PcmoverUiViewModel)((PcmoverUiView)value).DataContext).TransferName;
                    // Tells listeners which transfer the visible tab belongs to, keyed by its
                    // TransferName.
                    eventAggregator.GetEvent<TransferTabChanged>().Publish(name);
                }
            }
        }

        public bool ShowReportList
        {
            get { return showReportList; }
            private set { SetProperty(ref showReportList, value); }
        }

        public ObservableCollection<Reports> ReportsList
        {
            get { return _ReportsList; }
            private set { SetProperty(ref _ReportsList, value); }
        }

        public Reports CurrentSelectedReport
        {
            get { return _CurrentSelectedReport; }
            set { SetProperty(ref _CurrentSelectedReport, value); }
        }

        public bool IsPolicyPopupOpen
        {
            get { return _IsPolicyPopupOpen; }
            private set { SetProperty(ref _IsPolicyPopupOpen, value); }
        }
        public ObservableCollection<PolicyFileName> Files
        {
            get
            {
                return _Files;
            }

            private set
            {
                SetProperty(ref _Files, value);
            }
        }

        public PolicyFileName CurrentSelectedFile
        {
            get { return _CurrentSelectedFile; }
            set
            {
                // A null selection, which a list can report while it is being replaced, is ignored
                // so the last chosen policy stays. PolicyName is updated first, so a list
                // selection also becomes the policy to publish.
                if (value == null)
                {
                    return;
                }
                PolicyName = value;
                SetProperty(ref _CurrentSelectedFile, value);
            }
        }

        public PolicyFileName PolicyName
        {
            get { return _PolicyName; }
            set
            {
                // Null is ignored here too, so once a policy has been picked it can't be cleared
                // through this setter.
                if (value == null)
                {
                    return;
                }
                SetProperty(ref _PolicyName, value);
            }
        }

        public bool IsAboutOpen
        {
            get { return isAboutOpen; }
            set
            {
                SetProperty(ref isAboutOpen, value);
            }
        }

        public string AppVersion
        {
            get { return _AppVersion; }
            set { SetProperty(ref _AppVersion, value); }
        }


        #endregion

        #region Constructor(s)

        /// <summary>
        /// For Design Time only
        /// </summary>
        [Obsolete("For design only", true)]
        public MainWindowViewModel()
        {
        }

        /// <summary>
        /// Constructor for MainWindowViewModel
        /// </summary>
        /// <param name="container">The DI container</param>
        /// <param name="config">The Transfer Manager Configuration</param>
        /// <param name="eventAggregator">The event aggregator</param>
        public MainWindowViewModel(IUnityContainer container, ITransferManagerConfiguration config, IEventAggregator eventAggregator) : base(container, eventAggregator)
        {
            this.config = config;

            // This is the only subscription without ThreadOption.UIThread, so Prism runs
            // OnShowServices on the publisher's thread.
            eventAggregator.GetEvent<ShowServicesRegion>().Subscribe(OnShowServices);
            eventAggregator.GetEvent<ShowTransferConfiguration>().Subscribe(OnShowTransferConfiguration, ThreadOption.UIThread);
            eventAggregator.GetEvent<ShowPcmDetail>().Subscribe(OnShowPCMDetail, ThreadOption.UIThread);
            eventAggregator.GetEvent<ShowScriptScreen>().Subscribe(OnShowScriptRegion, ThreadOption.UIThread);
            eventAggregator.GetEvent<DriveTransferStarted>().Subscribe(OnDriveTransferStarted, ThreadOption.UIThread);
            eventAggregator.GetEvent<ShowReports>().Subscribe(OnShowReports, ThreadOption.UIThread);
            eventAggregator.GetEvent<PolicyRequested>().Subscribe(OnPolicyRequested, ThreadOption.UIThread);
            eventAggregator.GetEvent<IsAuthenticated>().Subscribe(OnSendComputerList, ThreadOption.UIThread);
            _eventAggregator = eventAggregator;
            // Each command runs the matching private handler further down.
            WindowClosing = new DelegateCommand(OnWindowClosingCommand);
            OnOpenReport = new DelegateCommand(OnOpenReportCommand);
            OnCancelReportList = new DelegateCommand(OnCancelReportListCommand);
            OnPolicyOK = new DelegateCommand(OnPolicyOKCommand);
            OnPolicyCancel = new DelegateCommand(OnPolicyCancelCommand);
            OnPolicyBrowse = new DelegateCommand(OnPolicyBrowseCommand);

            // The can-execute callbacks always return true, so these commands are never disabled.
            OnAbout = new DelegateCommand(OnAboutCommand, CanOnAboutCommand);
            OnSupportLink = new DelegateCommand(OnSupportLinkCommand, CanOnSupportLinkCommand);

            // Initial layout: the first column is 400 wide and the side column is collapsed to 0
            // until a side region opens.
            BorderBrush = Brushes.Silver;
            SecondWidth = new GridLength(0);
            FirstWidth = new GridLength(400);

            // Version of the assembly that contains this class, as shown in the About popup
            // binding.
            AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Title = Properties.Resources.Title;

            // The returned task is discarded, so construction continues while any FIPS warning
            // dialog is pending; the registry read itself runs before the method's first await.
            _ = CheckFIPS();

            // Under a required logon the lists and service region stay hidden and only the logon
            // popup is shown; they appear when an IsAuthenticated publish reaches
            // OnSendComputerList.
            if (ShouldAuthenticate())
            {
                IsTransferListShown = false;
                IsPolicyListShown = false;
                ShowServiceListRegion = false;
                eventAggregator.GetEvent<PopupEvents.ShowPopup>().Publish(new PopupEvents.ResolveInfo(typeof(LogonPopupView)));
            }
            else
            {
                ShowServiceListRegion = config.UseTransferManager;
                IsTransferListShown = config.UseTransferManager;
                IsPolicyListShown = config.UsePolicyManager;

                // With no logon needed, IsAuthenticated is published straight away, which reaches
                // OnSendComputerList through the UI-thread subscription, and the computer list is
                // requested here as well.
                eventAggregator.GetEvent<IsAuthenticated>().Publish();
                eventAggregator.GetEvent<PopulateComputerList>().Publish();
            }
            // All three side regions start closed, which matches the zero SecondWidth set above.
            ShowConfigureTransferRegion = false;
            ShowScriptRegion = false;
            ShowPcmDetailRegion = false;

            // CreateDirectory also makes any missing parent folders, so the whole Elretra\PCmover
            // chain exists after this.
            if (!Directory.Exists(_Path))
            {
                Directory.CreateDirectory(_Path);
            }

            // If PolicyPath variable does not exist, set to transferman directory
            if (Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User) == null)
            {
                // _Path ends in a backslash, so GetDirectoryName returns the folder itself, e.g.
                // "...\Elretra\PCmover\" gives "...\Elretra\PCmover".
                String path = Path.GetDirectoryName(_Path);
                Environment.SetEnvironmentVariable("PolicyPath", path, EnvironmentVariableTarget.User);
            }

            // Get Policies from directory
            GetPolicies();
            IsPolicyPopupOpen = false;
            // ShowVpro simply mirrors config.UseVpro.
            if (config.UseVpro)
            {
                ShowVpro = true;
            }
            else
            {
                ShowVpro = false;
            }
        }

        /// <summary>
        /// Runs once authentication has succeeded or was not needed: it shows the lists that the
        /// configuration enables, asks for the computer list, and publishes ShowServicesRegion,
        /// which comes back to OnShowServices to set ShowServiceListRegion.
        /// </summary>
        private void OnSendComputerList()
        {
            IsTransferListShown = config.UseTransferManager;
            IsPolicyListShown = config.UsePolicyManager;
            _eventAggregator.GetEvent<PopulateComputerList>().Publish();
            _eventAggregator.GetEvent<ShowServicesRegion>().Publish(config.UseTransferManager);
        }

        /// <summary>
        /// A non-empty path preselects that file and turns on UsePolicyFile; an empty or null path
        /// keeps the previous choice. Either way the folders are rescanned before the popup opens.
        /// </summary>
        private void OnPolicyRequested(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                UsePolicyFile = true;
                PolicyName = new PolicyFileName(path);
            }
            GetPolicies();
            IsPolicyPopupOpen = true;
        }

        private void OnShowTransferConfiguration(bool show)
        {
            ShowConfigureTransferRegion = show;
            if(show)
            {
                // Each side pane shares this width, so hiding one of them collapses the column
                // only when no other pane's flag is still set.
                SecondWidth = new GridLength(350);
            }
            else
            {
                // Example: closing the configuration region while the script region is still open
                // keeps 350; closing it when the other two flags are false gives 0.
                SecondWidth = new GridLength(ShowConfigureTransferRegion || ShowPcmDetailRegion || ShowScriptRegion ? 350 : 0);
            }
        }

        /// <summary>
        /// Same width rule as OnShowTransferConfiguration, applied to the PCM detail region.
        /// </summary>
        private void OnShowPCMDetail(bool show)
        {
            ShowPcmDetailRegion = show;
            if (show)
            {
                SecondWidth = new GridLength(350);
            }
            else
            {
                SecondWidth = new GridLength(ShowConfigureTransferRegion || ShowPcmDetailRegion || ShowScriptRegion ? 350 : 0);
            }
        }

        /// <summary>
        /// Same width rule again, for the script region.
        /// </summary>
        private void OnShowScriptRegion(bool show)
        {
            ShowScriptRegion = show;
            if (show)
            {
                SecondWidth = new GridLength(350);
            }
            else
            {
                SecondWidth = new GridLength(ShowConfigureTransferRegion || ShowPcmDetailRegion || ShowScriptRegion ? 350 : 0);
            }
        }

        /// <summary>
        /// A drive transfer start switches the transfer tabs to index 1; the transfer model itself
        /// is not used.
        /// </summary>
        private void OnDriveTransferStarted(TransferModel transferModel)
        {
            TabIndex = 1;
        }

        #endregion

        #region OnWindowClosing
        /// <summary>
        /// Set for the whole closing sequence so that a second close request arriving while the
        /// confirmation dialog is awaited does not run the checks again.
        /// </summary>
        private bool _closing;

        /// <summary>
        /// Gets the command which handles the window closing.
        /// </summary>
        public DelegateCommand WindowClosing { get; private set; }

        /// <summary>
        /// Handles the Closed event command
        /// Used to free up any resources
        /// </summary>
        private async void OnWindowClosingCommand()
        {
            // A repeated request while _closing is already set skips the checks and goes straight
            // to Shutdown.
            if (!_closing)
            {
                _closing = true;
                var transfers = container.Resolve<ITransferCollection>();
                if (transfers != null)
                {
                    // Only transfers this instance is actively driving trigger the question;
                    // otherwise the collection is disposed without asking.
                    if (transfers.IsDrivingAnyTransfers)
                    {
                        if (await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.KillActive,
                                Properties.Resources.ActiveTransfers, PopupEvents.MBType.YesNo, MessageBoxImage.Question) ==
                            MessageBoxResult.No)
                        {
                            // Clearing the flag lets a later close request ask again.
                            _closing = false; // Don't exit the app, the user still has transfers to wait for.
                            return; // The user pressed NO; return to the UI.
                        }
                    }

                    // Transfers are disposed only after the user has agreed or when none are
                    // active, and before the monitor collection is released.
                    transfers.Dispose();
                }

                container.Resolve<IPcmMonitorCollection>()?.Dispose();
            }

            Shutdown();
        }

        /// <summary>
        /// Stops discovery through IPcmoverWcf, which is resolved only in transfer-manager mode,
        /// then ends the WPF application.
        /// </summary>
        private void Shutdown()
        {
            if (config.UseTransferManager)
            {
                container.Resolve<IPcmoverWcf>().StopDiscovery();
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Reads the system FIPS policy value "Enabled" from HKLM. A missing key leaves fipsEnabled
        /// false through the null check, and a missing or non-integer value throws on the cast and
        /// is caught, which also leaves it false. Any non-zero value shows a warning dialog, and
        /// once the user presses OK the application shuts down.
        /// </summary>
        private async Task CheckFIPS()
        {
            bool fipsEnabled = false;
            try
            {
                using (RegistryKey fipsKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", false))
                {
                    if (fipsKey != null)
                        fipsEnabled = ((int)fipsKey.GetValue("Enabled") != 0);
                }
            }
            catch (Exception)
            {
                //Do nothing, just means the registry key doesn't exist.
                //Leave fipsEnabled at false
            }
            if (fipsEnabled)
            {
                await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.FIPSError, Properties.Resources.FIPSErrorTitle, PopupEvents.MBType.OK, MessageBoxImage.Exclamation);
                Shutdown();
            }
        }
        #endregion

        #region Report List
        public DelegateCommand OnOpenReport { get; private set; }

        /// <summary>
        /// Opens the selected report if there is one, then hides the list either way.
        /// </summary>
        private void OnOpenReportCommand()
        {
            CurrentSelectedReport?.Open();
            ShowReportList = false;
        }

        public DelegateCommand OnCancelReportList { get; private set; }
        
        private void OnCancelReportListCommand()
        {
            ShowReportList = false;
        }
        #endregion

        #region Policy
        /// <summary>
        /// Lists *.pdf files first, then *.csv files, from the top level of path only, and then
        /// shows the list. If path is null, missing or unreadable, GetFiles throws, ReportsList
        /// stays as the new empty collection and the list is not shown.
        /// </summary>
        private void OnShowReports(string path)
        {
            try
            {
                ReportsList = new ObservableCollection<Reports>();
                var list = new List<string>();
                list.Add(@"*.pdf");
                list.Add(@"*.csv");
                var files = list.ToArray().SelectMany(f => Directory.GetFiles(path, f)).ToArray();
                foreach (var file in files)
                {
                    ReportsList.Add(new Reports(file));
                }
                ShowReportList = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets all the policy files in the transferman directory.
        /// </summary>
        public void GetPolicies()
        {
            // Get PolicyPath variable
            var policyPathVariable = Environment.GetEnvironmentVariable("PolicyPath", EnvironmentVariableTarget.User);

            // Check if path has been set
            if (policyPathVariable != null)
            {
                // Get all paths from variable
                string[] paths = policyPathVariable.Split(Path.PathSeparator);
                
                // Get .pol files from each path
                Files = new ObservableCollection<PolicyFileName>();
                // Entries are split on Path.PathSeparator, which is ';' on Windows; for
                // "C:\a;;C:\b" the empty middle entry is skipped. A missing or unreadable folder
                // is skipped silently and the others are still scanned. Files is replaced by a new
                // collection on each call, but only when PolicyPath is set; otherwise the old list
                // stays.
                foreach (string path in paths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            foreach (string file in Directory.GetFiles(path, "*.pol"))
                            {
                                Files.Add(new PolicyFileName(file));
                            }
                        }
                        catch (Exception)
                        {
                            //No policy directory.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if there is a policy file in the default path in the registry.
        /// </summary>
        private bool IsDefaultPolicy()
        {
            // Returns true only when the key opens and the value exists with a non-empty string
            // form; a missing key, missing value or read error all give false.
            try
            {
                using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(_policySettingsKeyPath, false))
                {
                    if (settingsKey != null)
                    {
                        object obj = settingsKey.GetValue(_defaultPolicyPathValueName);
                        if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Do nothing, just means the registry key doesn't exist.
            }
            return false;
        }

        public DelegateCommand OnPolicyOK { get; private set; }
        private void OnPolicyOKCommand()
        {
            // Publishes the chosen PolicyName only when UsePolicyFile is on, and null otherwise.
            // PolicyName can still be null if no file was ever picked.
            IsPolicyPopupOpen = false;
            if (!UsePolicyFile)
            {
                _eventAggregator.GetEvent<PolicySelected>().Publish(null);
            }
            else
            {
                _eventAggregator.GetEvent<PolicySelected>().Publish(PolicyName);
            }
        }

        public DelegateCommand OnPolicyCancel { get; private set; }
        private void OnPolicyCancelCommand()
        {
            // Cancelling publishes null, the same result as choosing to use no policy file.
            IsPolicyPopupOpen = false;
            _eventAggregator.GetEvent<PolicySelected>().Publish(null);
        }

        public DelegateCommand OnPolicyBrowse { get; private set; }
        private void OnPolicyBrowseCommand()
        {
            // ShowDialog returns bool?, and only true means a file was picked; cancel or close
            // leaves PolicyName unchanged.
            var policyFileBrowse = CreatePolicyFileDialog("Select Policy File");
            if (policyFileBrowse.ShowDialog() == true)
            {
                PolicyName = new PolicyFileName(policyFileBrowse.FileName);
            }
        }
        #endregion

        #region About

        public DelegateCommand OnAbout { get; private set; }
        private bool CanOnAboutCommand()
        {
            return true;
        }
        private void OnAboutCommand()
        {
            // Opening the About popup only sets IsAboutOpen; nothing in this class sets it back to
            // false.
            IsAboutOpen = true;
        }

        #endregion

        #region Support

        public DelegateCommand OnSupportLink { get; private set; }
        private bool CanOnSupportLinkCommand()
        {
            return true;
        }
        private void OnSupportLinkCommand()
        {
            try
            {
                // Builds a mailto URI from the resource address and hands it to the shell, which
                // opens the default mail handler. Any failure, such as no handler being
                // registered, is ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:" + Properties.Resources.TechSupportEmail));
            }
            catch
            {
                //Do nothing
            }
        }

        #endregion

        /// <summary>
        /// Creates policy file dialog.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        private OpenFileDialog CreatePolicyFileDialog(string title)
        {
            // Starting folder: the local data folder when no policy has been chosen, the chosen
            // file's folder when it has a path, and otherwise null, which leaves the choice to the
            // dialog. RestoreDirectory puts the process's current directory back after the dialog
            // closes.
            string filePath = null;
            if (PolicyName == null)
            {
                filePath = _Path;
            }
            else
            {
                if (!string.IsNullOrEmpty(PolicyName.FilePath))
                {
                    filePath = Path.GetDirectoryName(PolicyName.FilePath);
                }
            }
            return new OpenFileDialog()
            {
                RestoreDirectory = true,
                InitialDirectory = filePath,
                DefaultExt = ".pol",
                Filter = "Policy Files (*.pol)|*.pol",
                Title = title
            };
        }

        private void OnShowServices(bool showServices)
        {
            // Reached directly and through OnSendComputerList's ShowServicesRegion publish.
            ShowServiceListRegion = showServices;
        }

        #region Static methods

        #region Domain Methods
        /// <summary>
        /// This determines if the users computer is part of a domain.
        /// </summary>
        /// <returns></returns>
        internal static bool IsDomainMember()
        {
            // Asks WMI for Win32_ComputerSystem.PartOfDomain on this machine, and a null value
            // counts as false. If WMI fails, it falls back to comparing the user's domain name
            // with the machine name, ignoring case; a local account reports the machine name as
            // its domain. For example, domain "CORP" and machine "PC01" give true.
            try
            {
                using (ManagementObject result = new ManagementObject(string.Format("Win32_ComputerSystem.Name='{0}'", Environment.MachineName)))
                {
                    result.Get();
                    object valDomainRole = result["PartOfDomain"];
                    return valDomainRole != null && (bool)valDomainRole;
                }
            }
            catch
            {
                return (Environment.UserDomainName?.ToLower() != Environment.MachineName?.ToLower());
            }
        }

        /// <summary>
        /// This function determines if a user is a member of the PCmover Admins domain group.
        /// </summary>
        /// <param name="username">Username to check against.</param>
        /// <param name="password">Password to check against.</param>
        /// <param name="domainName">Name of specific domain that you want to connect to.</param>
        /// <returns>True if member, False if not.</returns>
        internal static bool DomainAuthentication(string username, string password, string domainName)
        {
            // Binds to the domain with the given credentials and looks up the admin group held in
            // _adminGroup. It returns at the first member whose SAM account name matches, with the
            // result of validating the credentials. A missing group, no match or any exception,
            // such as an unreachable domain, gives false.
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domainName,
                    username, password))
                {
                    GroupPrincipal uGroup = GroupPrincipal.FindByIdentity(context, IdentityType.Name, _adminGroup);
                    if (uGroup != null)
                    {
                        // GetMembers(true) expands nested groups, so a user inside a subgroup of
                        // the admin group passes. The group and the search are released on every
                        // path.
                        using (uGroup)
                        using (PrincipalSearchResult<Principal> members = uGroup.GetMembers(true))
                        {
                            foreach (Principal p in members)
                            {
                                // The match is on SamAccountName ignoring case, so username must
                                // be the plain account name, not a "user@domain" form.
                                if (String.Equals(p.SamAccountName, username, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    return context.ValidateCredentials(username, password);
                                }
                            }
                        }
                    }
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// This method determines if the main window should require domain authentication upon start.
        /// </summary>
        /// <returns>True if should authenticate, false if not.</returns>
        internal static bool ShouldAuthenticate()
        {
            // Both flags come from branding resources through Convert.ToBoolean, so each must read
            // "True" or "False" in any letter case.
            bool enforceStandard = Convert.ToBoolean(PcmBrandUI.Properties.Resources.Feature_EnforceStandardDomainAuthentication);
            bool enforceLight = Convert.ToBoolean(PcmBrandUI.Properties.Resources.Feature_EnforceLightDomainAuthentication);

            // With neither enforcement flag set, no logon is required at all.
            if (!enforceStandard && !enforceLight)
            {
                return false;
            }

            // Decision: a non-domain machine returns enforceStandard, and so does a domain with no
            // admin group. A user directly in the group returns false. Any other domain user
            // returns true, even when only the light mode is set, and so does any error in these
            // lookups.
            if (IsDomainMember())
            {
                try
                {
                    using (PrincipalContext domain = new PrincipalContext(ContextType.Domain))
                    using (GroupPrincipal adminGroup = GroupPrincipal.FindByIdentity(domain, _adminGroup))
                    {
                        if (adminGroup == null)
                        {
                            return enforceStandard;
                        }
                    }

                    using (UserPrincipal user = UserPrincipal.Current)
                    using (DirectoryEntry de = (DirectoryEntry)user.GetUnderlyingObject())
                    {
                        // memberOf holds distinguished names of direct group memberships only, so
                        // unlike DomainAuthentication, nested membership does not count here.
                        object[] memberOf = GetAdPropertyValueObjectArray(de, "memberOf");
                        if (memberOf != null)
                        {
                            foreach (var m in memberOf)
                            {
                                string adPath = m as string;
                                if (adPath.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Takes the CN part of each distinguished name. For example,
                                    // "CN=Admins,OU=Groups,DC=x" has its first comma at index 9,
                                    // so Substring(3, 6) gives "Admins"; with no comma the whole
                                    // rest of the string is taken. The result is compared with
                                    // _adminGroup using ==, so case must match exactly.
                                    int end = adPath.IndexOf(",", 3);
                                    string adGroup;
                                    if (end >= 0)
                                    {
                                        adGroup = adPath.Substring(3, (end - 3));
                                    }
                                    else
                                    {
                                        adGroup = adPath.Substring(3);
                                    }
                                    if (adGroup == _adminGroup)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
                catch
                {
                    return true;
                }
            }
            else
            {
                return enforceStandard;
            }
        }

        /// <summary>
        /// This method gets the users membership of AD groups.
        /// </summary>
        /// <param name="userAccount">Directory entry of account.</param>
        /// <param name="adPropertyKey">User property key.</param>
        /// <returns>Object array of groups.</returns>
        private static Object[] GetAdPropertyValueObjectArray(DirectoryEntry userAccount, string adPropertyKey)
        {
            // A single-valued directory property comes back as a plain string and a multi-valued
            // one as object[]. One group membership is therefore wrapped into a one-element array,
            // so the caller can always loop. When the property has no value, the result is null.
            Object[] obj = null; //the array that we're going to get

            //We need to check if Properties actually has an entry for that key because, if not,
            // and if we try userAccount.Properties[adPropertyKey].value we will always have null
            PropertyValueCollection propertiesEntry = userAccount.Properties[adPropertyKey];
            if (propertiesEntry != null)
            {
                object propertiesEntryValue = propertiesEntry.Value;

                if (propertiesEntryValue != null)
                {

                    if (propertiesEntryValue is string)
                    {
                        obj = new Object[1];
                        obj[0] = propertiesEntryValue;
                    }
                    else
                    {
                        obj = (Object[])propertiesEntryValue;
                    }

                }
            }

            return obj;
        }
        #endregion
        #endregion
    }
}
