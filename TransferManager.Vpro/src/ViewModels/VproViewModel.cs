/*
 * Drives a WPF tab that lists computers reported by an EMA server, lets the user filter them by
 * endpoint group and sort them by column, and answers install-state and script requests for them
 * over the event aggregator. At construction a one-shot DispatcherTimer starts a background loop
 * that checks EMAdata every 100 ms and, once authenticated, loads endpoints through
 * FindEmaComputers. That method fills Computers, rebuilds GroupNames and GroupList, then calls
 * Filter and FindInstallState. Filter copies Computers into a fresh FilteredComputers collection
 * for the selected group, and Sort reorders that collection in place. The view binds to
 * FilteredComputers and FindComputer searches only there, while GroupNames keeps "All" at index 0
 * with the groups after it in GroupList order, which Filter relies on.
 */
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Unity;
using Unity.Resolution;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using TransferManager.Infrastructure;
using UiEvents = TransferManager.Infrastructure.UiEvents;
using TransferManager.Vpro.Properties;
using TransferManager.Vpro.Views;

namespace TransferManager.Vpro.ViewModels
{
    /// <summary>
    /// MVVM VM for VPro UI
    /// </summary>
    public class VproViewModel : BindableBase, ILoaded, ITabActiveAware
    {
        // Cache the EventAggregator
        private readonly IEventAggregator eventAggregator;
        private readonly ITransferManagerConfiguration config;
        /// <summary>
        /// Instance handed to the logon popup as its emaData constructor argument; connection state
        /// elsewhere is read through the static EMAdata members.
        /// </summary>
        private readonly EMAdata emaData;

        /// <summary>
        /// Endpoint records from the last GetEndpoints call; FindInstallState and FindScriptState
        /// walk this list and match each record to a view model by EndpointId.
        /// </summary>
        private List<IntelEMA.EndpointData> Endpoints = new List<IntelEMA.EndpointData>();
        /// <summary>
        /// Every loaded computer regardless of group; FindEmaComputers appends to it, and
        /// RefreshCommandExecute and OnEmaConfigured replace it with an empty collection before
        /// reloading.
        /// </summary>
        public ObservableCollection<ComputerViewModel> Computers { get; set; } = new ObservableCollection<ComputerViewModel>();
        /// <summary>
        /// Lock registered with WPF collection synchronization for Computers; each of the three
        /// bound collections has its own lock object.
        /// </summary>
        private readonly object _computersLock = new object();
        private ObservableCollection<ComputerViewModel> _filteredComputers = new ObservableCollection<ComputerViewModel>();
        private readonly object _filteredComputersLock = new object();
        /// <summary>
        /// Groups from the server; entry i here matches GroupNames[i + 1], because GroupNames
        /// starts with "All".
        /// </summary>
        List<IntelEMA.EndpointGroup> GroupList;
        private ObservableCollection<String> _GroupNames = new ObservableCollection<String>();
        private readonly object _groupNamesLock = new object();
        /// <summary>
        /// Computed from Computers, so the view only sees a new count when FindEmaComputers raises
        /// its change notice.
        /// </summary>
        public int NumTotalComputers => Computers.Count;
        public ObservableCollection<ComputerViewModel> FilteredComputers
        {
            get { return _filteredComputers; }
            private set
            {
                // The polling task filters and sorts too, so each new collection is synchronized as
                // the first one is, on the thread that made this view model, before it is bound.
                timer.Dispatcher.Invoke(() => BindingOperations.EnableCollectionSynchronization(value, _filteredComputersLock));
                // SetProperty notifies the view, which then rebinds to the newly built collection.
                SetProperty(ref _filteredComputers, value);
            }
        }
        /// <summary>
        /// Computed count; Filter raises its change notice after each replacement of
        /// FilteredComputers.
        /// </summary>
        public int NumDisplayedComputers => FilteredComputers.Count;
        public ObservableCollection<String> GroupNames
        {
            get { return _GroupNames; }
            set { SetProperty(ref _GroupNames, value); }
        }
        private int _filterIndex;
        /// <summary>
        /// Selected index in the group list: 0 shows all computers, n shows the group GroupList[n -
        /// 1], and a negative index leaves the current list alone.
        /// </summary>
        public int FilterIndex
        {
            get { return _filterIndex; }
            set
            {
                if (SetProperty(ref _filterIndex, value))
                {
                    // SetProperty returns false for an unchanged value, so refiltering only
                    // happens on a real change.
                    Filter();
                }
            }
        }

        private String _ConnectedStatus = Resources.Offline;
        public String ConnectedStatus
        {
            get => _ConnectedStatus;
            set => SetProperty<String>(ref _ConnectedStatus, value);
        }

        /// <summary>
        /// Starts red to match the Offline status text above.
        /// </summary>
        private Brush _ConnectedColor = Brushes.Red;
        public Brush ConnectedColor
        {
            get => _ConnectedColor;
            set => SetProperty<Brush>(ref _ConnectedColor, value);
        }

        /// <summary>
        /// Created in the constructor, so its Dispatcher belongs to the constructing thread; the
        /// FilteredComputers setter invokes on it, which means the timer must exist before any
        /// filtering runs.
        /// </summary>
        private DispatcherTimer timer { get; set; }

        /// <summary>
        /// Pack paths to the header arrow images in this assembly; the blank icon marks columns
        /// that are not the sort key.
        /// </summary>
        private static readonly string _upImage = "/TransferManager.Vpro;component/Assets/up.png";
        private static readonly string _downImage = "/TransferManager.Vpro;component/Assets/down.png";
        private static readonly string _noImage = "/TransferManager.Vpro;component/Assets/noIcon.png";

        /// <summary>
        /// Up arrow for the reversed (descending) order, down arrow for ascending.
        /// </summary>
        private string SortImage => _isSortReversed ? _upImage : _downImage;

        private SortOrder _sortSelection;
        /// <summary>
        /// Picking the current column again flips IsSortReversed, whose setter sorts; picking a new
        /// column resets to ascending through the backing field, so no extra sort or change notice
        /// comes from IsSortReversed. Example: clicking State twice sorts ascending with the down
        /// arrow, then descending with the up arrow.
        /// </summary>
        private SortOrder SortSelection
        {
            get { return _sortSelection; }
            set
            {
                if (_sortSelection == value)
                {
                    // Users may sort the same way to toggle reverse
                    IsSortReversed = !IsSortReversed;
                }
                else
                {
                    _sortSelection = value;
                    _isSortReversed = false;
                    Sort();
                }

                // Afterwards only the selected header shows an arrow and the rest show the blank
                // icon; None blanks all four.
                switch (_sortSelection)
                {
                    case SortOrder.Computer:
                        ComputerListDirection = SortImage;
                        StateListDirection = _noImage;
                        PCmoverListDirection = _noImage;
                        GroupListDirection = _noImage;
                        break;

                    case SortOrder.State:
                        ComputerListDirection = _noImage;
                        StateListDirection = SortImage;
                        PCmoverListDirection = _noImage;
                        GroupListDirection = _noImage;
                        break;

                    case SortOrder.PCmover:
                        ComputerListDirection = _noImage;
                        StateListDirection = _noImage;
                        PCmoverListDirection = SortImage;
                        GroupListDirection = _noImage;
                        break;

                    case SortOrder.Group:
                        ComputerListDirection = _noImage;
                        StateListDirection = _noImage;
                        PCmoverListDirection = _noImage;
                        GroupListDirection = SortImage;
                        break;

                    case SortOrder.None:
                        ComputerListDirection = _noImage;
                        StateListDirection = _noImage;
                        PCmoverListDirection = _noImage;
                        GroupListDirection = _noImage;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sorting enum.  We don't trust that the user keeps the sort list in sync
        /// with the underlying code, so we'll have a translating function to turn
        /// the sort combo index into one of these.
        /// </summary>
        public enum SortOrder
        {
            /// <summary>
            /// SortIndex casts the combo index straight to this enum, so 0 is None and 4 is Group;
            /// reordering the members changes that mapping.
            /// </summary>
            None,
            Computer,
            State,
            PCmover,
            Group
        }

        private int _sortIndex;
        public int SortIndex
        {
            get { return _sortIndex; }
            set
            {
                if (SetProperty(ref _sortIndex, value))
                {
                    // -1 means nothing is selected and becomes None; index 3 becomes PCmover.
                    // Unlike the SortSelection path, the reverse flag and header arrows are left
                    // untouched here.
                    SortOrder result = (SortOrder)(value == -1 ? 0 : value);
                    if (_sortSelection != result)
                    {
                        // only do something if the sorting type changes
                        _sortSelection = result;
                        Sort();
                    }
                }
            }
        }

        private bool _isSortReversed;
        /// <summary>
        /// Each real change re-sorts FilteredComputers in the new direction.
        /// </summary>
        public bool IsSortReversed
        {
            get { return _isSortReversed; }
            set { if (SetProperty(ref _isSortReversed, value)) Sort(); }
        }

        /// <summary>
        /// This and the three following paths hold the header arrow images that SortSelection sets;
        /// all four stay null until a header is first clicked.
        /// </summary>
        private String _ComputerListDirection;
        public String ComputerListDirection
        {
            get => _ComputerListDirection;
            set => SetProperty<String>(ref _ComputerListDirection, value);
        }

        private String _StateListDirection;
        public String StateListDirection
        {
            get => _StateListDirection;
            set => SetProperty<String>(ref _StateListDirection, value);
        }

        private String _PCmoverListDirection;
        public String PCmoverListDirection
        {
            get => _PCmoverListDirection;
            set => SetProperty<String>(ref _PCmoverListDirection, value);
        }

        private String _GroupListDirection;
        public String GroupListDirection
        {
            get => _GroupListDirection;
            set => SetProperty<String>(ref _GroupListDirection, value);
        }

        /// <summary>
        /// Starts at 80; it is only stored and announced for the view.
        /// </summary>
        private int _ColumnWidth = 80;
        public int ColumnWidth
        {
            get => _ColumnWidth; set => SetProperty(ref _ColumnWidth, value);
        }

        private bool _hasLoaded = false;

        /// <summary>
        /// Marks the first load under the filtered list lock; later loads change nothing.
        /// </summary>
        public void OnLoaded(UserControl view)
        {
            lock (_filteredComputersLock)
            {
                if (!_hasLoaded)
                {
                    _hasLoaded = true;
                }
            }
        }

        private bool _isActive;
        /// <summary>
        /// Only stored and announced; changing it starts or stops nothing in this class.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => SetProperty<bool>(ref _isActive, value);
        }
        /// <summary>
        /// Trace source passed to the runtime constructor; the design constructor leaves it null.
        /// </summary>
        public LlTraceSource Ts
        {
            get;
        }

        /// <summary>
        /// Constructs an instance of VProViewModel for design time view-model inspection
        /// </summary>
        [Obsolete("Constructor designed for design mode only", true)]
        public VproViewModel()
        {
            // Outside design mode this returns at once, leaving the collections empty and no timer
            // created.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            // Adds through the getter, so the setter, which needs the timer, is never reached
            // here.
            FilteredComputers.Add(new ComputerViewModel());
            var x = new ComputerViewModel
            {
                DisplayName = "TestLaptop",
                CurrentInstallState = "Unknown",
                IsInstallable = false,
                PowerState = "Off",
                GroupName = "Bubba Group",
            };
            FilteredComputers.Add(x);
            var x2 = new ComputerViewModel
            {
                DisplayName = "X13",
                CurrentInstallState = "Installed",
                IsInstallable = false,
                PowerState = "On",
                GroupName = "Bubba Group",
            };
            FilteredComputers.Add(x2);
        }

        /// <summary>
        /// Wires commands and event subscriptions, registers collection synchronization and seeds
        /// GroupNames with "All", and only then starts the polling timer, so the collections and
        /// handlers exist before any load begins.
        /// </summary>
        public VproViewModel(IEventAggregator eventAggregator, ITransferManagerConfiguration config, LlTraceSource ts)
        {
            this.eventAggregator = eventAggregator;
            this.config = config;
            Ts = ts;
            ConfigureEmaCommand = new DelegateCommand(ConfigureEmaCommandExecute);
            OnSort = new DelegateCommand<string>(OnSortCommand);
            emaData = new EMAdata("VPro Tab");

            // Bind collections
            BindingOperations.EnableCollectionSynchronization(Computers, _computersLock);
            // Registers the first filtered collection; each later one built by Filter is
            // registered in the FilteredComputers setter.
            BindingOperations.EnableCollectionSynchronization(FilteredComputers, _filteredComputersLock);
            BindingOperations.EnableCollectionSynchronization(GroupNames, _groupNamesLock);

            // subscribe to new EMA configuration
            eventAggregator.GetEvent<UiEvents.EmaConfigured>().Subscribe(OnEmaConfigured);

            // subscribe to Get Install State
            eventAggregator.GetEvent<UiEvents.GetInstallState>().Subscribe(OnGetInstallStateAsync);

            // subscribe to run script command
            eventAggregator.GetEvent<UiEvents.SendScriptCommand>().Subscribe(OnSendScriptCommandAsync);

            ConfigureEmaCommand = new DelegateCommand(ConfigureEmaCommandExecute);
            RefreshCommand = new DelegateCommand(RefreshCommandExecute);
            // Index 0 stays "All"; group refreshes only remove entries after it.
            GroupNames.Add(Resources.All);

            timer = new DispatcherTimer();
            // 100 ticks is 10 microseconds, so the first tick arrives almost at once; the handler
            // stops the timer, making it a one-shot launcher for the polling loop.
            timer.Interval = TimeSpan.FromTicks(100);
            timer.Tick += async (object sender, EventArgs args) =>
            {
                timer.Stop();
                // The loop runs on a pool thread and repeats every 100 ms until EMAdata reports
                // itself initialized.
                await Task.Run(async () =>
                {
                    while (!EMAdata.IsInitialized)
                    {
                        // this fires continually
                        if (EMAdata.IsAuthenticated)
                        {
                            ConnectedStatus = Resources.Online;
                            ConnectedColor = Brushes.Black;
                            // Init is awaited on every authenticated pass while IsInitialized
                            // stays false, so the endpoint load repeats until that flag turns
                            // true.
                            await Init();
                        }
                        else
                        {
                            ConnectedStatus = Resources.Offline;
                            ConnectedColor = Brushes.Red;
                        }
                        await Task.Delay(100);
                    }
                });
            };
            timer.Start();
        }

        /// <summary>
        /// Loads endpoints, groups and install-check flags through FindEmaComputers.
        /// </summary>
        private async Task Init()
        {
            await FindEmaComputers();
        }

        public DelegateCommand ConfigureEmaCommand { get; set; }

        /// <summary>
        /// Asks the popup service to resolve EmaLogonView through Unity, overriding its constructor
        /// parameter named emaData with this view model's instance; nothing is shown if either
        /// field is null.
        /// </summary>
        private void ConfigureEmaCommandExecute()
        {
            if (eventAggregator != null && emaData != null)
            {
                eventAggregator.GetEvent<Elretra.Tools.Popups.PopupEvents.ShowPopup>().Publish(new Elretra.Tools.Popups.PopupEvents.ResolveInfo(
                typeof(EmaLogonView),
                new ParameterOverride("emaData", emaData)));
            }
        }

        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// Walks GroupNames backwards from the end down to index 1, so each RemoveAt leaves
        /// unvisited indexes in place and "All" at index 0 survives; null or empty names are kept.
        /// Then it clears the endpoint list and reloads from the server into a fresh Computers
        /// collection.
        /// </summary>
        private async void RefreshCommandExecute()
        {
            // reset groups list
            for (int x = _GroupNames.Count - 1; x >= 1; x--)
            {
                if (!String.IsNullOrEmpty(_GroupNames[x]))
                {
                    _GroupNames.RemoveAt(x);
                }
            }

            // A new empty collection, because FindEmaComputers appends rather than clears.
            Computers = new ObservableCollection<ComputerViewModel>();
            Endpoints.Clear();
            await FindEmaComputers();
        }

        /// <summary>
        /// Handler for EmaConfigured: loads the settings, creates the API client if there is none,
        /// then tries to log in. Success clears loginFailed and reloads computers into a new
        /// collection; failure sets loginFailed and reopens the logon popup for another try.
        /// </summary>
        private async void OnEmaConfigured()
        {
            EMAdata.SetEMASettings();

            // do we have an ema server?
            if (EMAdata.emapi == null)
            {
                // if not: initialize EMA
                await EMAdata.InitializeEma();
            }

            // authenticate
            if (await Authenticate())
            {
                EMAdata.loginFailed = false;
                Computers = new ObservableCollection<ComputerViewModel>();
                await FindEmaComputers();
            }
            else
            {
                EMAdata.loginFailed = true;
                ConfigureEmaCommandExecute();
            }
        }

        /// <summary>
        /// Looks the computer up in the filtered list; when found, runs the script on its endpoint
        /// and publishes the same ScriptData, now holding the result, as ReceivedScriptResult. A
        /// computer not in the filtered list gets no reply.
        /// </summary>
        private async void OnSendScriptCommandAsync(ScriptData scriptData)
        {
            ComputerViewModel computer = FindComputer(scriptData.computerID);
            if (computer != null)
            {
                IntelEMA.ScriptReturnedData retVal = await EMAdata.emapi.DoSendScriptAsync(computer.EndPointData, scriptData.scriptCommand, scriptData.scriptID, scriptData.interpeterID);
                scriptData.scriptResult = retVal;
                eventAggregator.GetEvent<UiEvents.ReceivedScriptResult>().Publish(scriptData);
            }
        }

        private async void OnGetInstallStateAsync(string computerID)
        {
            // The lookup uses the filtered view; a computer not shown there is left alone.
            ComputerViewModel computer = FindComputer(computerID);
            if (computer == null)
                return;
            IntelEMA.InstallState installState;
            try
            {
                // If the API client is null or the call throws, the catch records the Error state,
                // so the exception never leaves this async void handler.
                installState = await EMAdata.emapi.GetInstallStateAsync(computer.EndPointData);
            }
            catch(Exception ex)
            {
                installState = IntelEMA.InstallState.Error;
                Ts.TraceException(ex, "OnGetInstallStateAsync");
            }

            computer.CurrentInstallState = InstallStateToString(installState);
            // Only a NotInstalled result makes the computer installable; Error, Timeout, Unknown
            // and Installed all clear the flag.
            computer.IsInstallable = installState == IntelEMA.InstallState.NotInstalled;
        }

        /// <summary>
        /// Turns an install state into its resource text; Error and any value not listed map to the
        /// error text.
        /// </summary>
        public static String InstallStateToString(IntelEMA.InstallState installState)
        {
            switch (installState)
            {
                case IntelEMA.InstallState.Timeout: return Resources.InstallStateTimeout;
                case IntelEMA.InstallState.Unknown: return Resources.InstallStateUnknown;
                case IntelEMA.InstallState.NotInstalled: return Resources.InstallStateNotInstalled;
                case IntelEMA.InstallState.Installed: return Resources.InstallStateInstalled;
                default: return Resources.InstallStateError;
            }
        }

        /// <summary>
        /// Rebuilds FilteredComputers as a new collection from Computers for the selected group,
        /// then sorts it unless sort is false. Example: with GroupNames ["All", "A", "B"] and
        /// FilterIndex 2, GroupList[1] ("B") is matched against each GroupName and only those
        /// computers are kept.
        /// </summary>
        private void Filter(bool sort = true)
        {
            // -1 means no selection, and the current list is kept.
            if (FilterIndex < 0)
            {
                return;
            }

            // special handling for All groups case
            if (FilterIndex == 0)
            {
                // set filtered computers to ALL computers
                FilteredComputers = new ObservableCollection<ComputerViewModel>(Computers);
            }
            else
            {
                // finds the computers with the right group
                IEnumerable<ComputerViewModel> sortedComputers = Enumerable.Where(Computers, c => c.GroupName == GroupList[FilterIndex - 1].Name);

                // set filtered computers
                FilteredComputers = new ObservableCollection<ComputerViewModel>(sortedComputers);
            }

            // A new collection starts in Computers order, so sorting here restores the chosen
            // column order.
            if (sort)
            {
                // sorts
                Sort();
            }

            // don't forget to update this!
            RaisePropertyChanged(nameof(NumDisplayedComputers));
        }

        /// <summary>
        /// Takes a column name as its parameter and forwards it to OnSortCommand.
        /// </summary>
        public DelegateCommand<string> OnSort { get; }

        /// <summary>
        /// Maps "Computer", "State", "PCmover" or "Group" to a SortSelection; any other text,
        /// including null, changes nothing.
        /// </summary>
        private void OnSortCommand(string what)
        {
            switch (what)
            {
                case "Computer":
                    SortSelection = SortOrder.Computer;
                    break;

                case "State":
                    SortSelection = SortOrder.State;
                    break;

                case "PCmover":
                    SortSelection = SortOrder.PCmover;
                    break;

                case "Group":
                    SortSelection = SortOrder.Group;
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Shows offline first, then logs in with the stored credentials. ret starts as
        /// Unauthorized, so it stays a failure if both tries throw. Only OK counts as success and
        /// switches the status online; any other code, such as Forbidden, returns false and leaves
        /// it offline.
        /// </summary>
        private async Task<bool> Authenticate()
        {
            HttpStatusCode ret = HttpStatusCode.Unauthorized;

            ConnectedStatus = Resources.Offline;
            ConnectedColor = Brushes.Red;
            Ts.TraceVerbose("Before Authenticate");
            try
            {
                ret = await EMAdata.emapi.AuthenticateAsync(EMAdata.username, EMAdata.password);
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex, "Authenticate");
                // After an exception the login is tried once more; a second failure is a failed
                // login.
                try
                {
                    ret = await EMAdata.emapi.AuthenticateAsync(EMAdata.username, EMAdata.password);
                }
                catch (Exception ex2)
                {
                    Ts.TraceException(ex2, "Authenticate");
                }
            }

            if (ret == HttpStatusCode.OK)
            {
                ConnectedStatus = Resources.Online;
                ConnectedColor = Brushes.Black;
            }
            Ts.TraceVerbose("Authenticate: Ret = " + ret.ToString());

            return (ret == HttpStatusCode.OK);
        }

        /// <summary>
        /// Appends, without clearing, one view model per fetched endpoint to Computers, then
        /// refreshes the group lists, refilters and marks which shown computers can be checked.
        /// </summary>
        private async Task FindEmaComputers()
        {
            // Replaces the stored endpoint list, which FindInstallState walks afterwards.
            Endpoints = await EMAdata.GetEndpoints();

            foreach (var endpoint in Endpoints)
            {
                var computerViewModel = new ComputerViewModel(eventAggregator, Ts)
                {
                    DisplayName = endpoint.ComputerName,
                    GroupName = endpoint.EndpointGroupName,
                    EndPointData = endpoint,
                };

                // Either a direct or a CIRA connection counts; a null flag counts as not
                // connected.
                bool amConnected = endpoint.IsConnected.GetValueOrDefault() || endpoint.IsCiraConnected.GetValueOrDefault();
                if (amConnected)
                {
                    // installState is fixed at Unknown here, so IsInstallable starts false until
                    // OnGetInstallStateAsync reports NotInstalled.
                    IntelEMA.InstallState installState = IntelEMA.InstallState.Unknown;
                    computerViewModel.CurrentInstallState = Resources.InstallStateUnknown;
                    computerViewModel.IsInstallable = (installState == IntelEMA.InstallState.NotInstalled);
                    // A missing power state is passed on as 10.
                    computerViewModel.PowerStateIndex = endpoint.PowerState ?? 10;
                }
                else
                {
                    // Unconnected computers get the not-connected text in place of a power state
                    // and are blocked from changes and install.
                    computerViewModel.PowerState = Resources.NotConnected;
                    computerViewModel.IsInstallable = false;
                    computerViewModel.CurrentInstallState = "";
                    computerViewModel.IsChangeable = false;
                }

                Computers.Add(computerViewModel);
            }

            // NumTotalComputers is computed, so its change notice has to be raised here.
            RaisePropertyChanged(nameof(NumTotalComputers));

            {
                GroupList = await EMAdata.GetEndpointGroupListAsync();
                // Drops every name after "All" before adding the current groups.
                while (GroupNames.Count > 1)
                    GroupNames.RemoveAt(1);
                foreach (var item in GroupList)
                {
                    // Group names replace those after "All", in the same order as GroupList, which
                    // Filter relies on when indexing.
                    GroupNames.Add(item.Name);
                }
            }

            // filter
            Filter();

            // find the remainder of the computer data
            FindInstallState();
        }

        /// <summary>
        /// Needs EMAdata.server; without it, or if the walk throws, the logon popup opens instead.
        /// Each endpoint is matched to a shown computer, so computers outside the current group
        /// filter are skipped.
        /// </summary>
        private void FindInstallState()
        {
            if (EMAdata.server != null)
            {
                try
                {
                    foreach (var endpoint in Endpoints)
                    {
                        ComputerViewModel computer = FindComputer(endpoint.EndpointId);
                        if (computer != null)
                        {
                            bool con = endpoint.IsConnected.GetValueOrDefault() || endpoint.IsCiraConnected.GetValueOrDefault();
                            // A missing power state counts as 2, which is not one of the checkable
                            // values, so a connected computer with no power state gets the unknown
                            // text.
                            int power = endpoint.PowerState ?? 2;
                            // Only connected machines whose power state is 0, 1 or 6 are enabled
                            // for install checks; other connected ones show the unknown state text.
                            if (con && (power == 0 || power == 1 || power == 6))
                            {
                                computer.IsCheckable = true;
                            }
                            else if (con)
                            {
                                computer.CurrentInstallState = InstallStateToString(IntelEMA.InstallState.Unknown);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ts.TraceException(ex, "FindInstallState");
                    ConfigureEmaCommandExecute();
                }
            }
            else
            {
                ConfigureEmaCommandExecute();
            }
        }

        /// <summary>
        /// For each shown computer whose install state text equals the Installed text, asks the
        /// server for a script instance, one endpoint at a time. -1 means none; any other ID makes
        /// the computer scriptable and is published in SetScriptData with the endpoint ID. An
        /// exception ends the walk for the remaining endpoints and is only traced.
        /// </summary>
        private async Task FindScriptState()
        {
            if (EMAdata.server != null)
            {
                try
                {
                    foreach (var endpoint in Endpoints)
                    {
                        ComputerViewModel computer = FindComputer(endpoint.EndpointId);
                        if (computer != null && computer.CurrentInstallState == Resources.InstallStateInstalled)
                        {
                            int scriptID = await EMAdata.emapi.DoGetScriptInstanceAsync(computer.EndPointData);
                            if (scriptID != -1)
                            {
                                computer.IsScriptable = true;
                                ScriptData data = new ScriptData();
                                data.computerID = computer.EndPointData.EndpointId;
                                data.scriptID = scriptID;
                                eventAggregator.GetEvent<UiEvents.SetScriptData>().Publish(data);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ts.TraceException(ex, "FindScriptState");
                }
            }
        }

        /// <summary>
        /// Linear search of the filtered list only; entries without endpoint data, such as
        /// design-time samples, are skipped, and null comes back when no EndpointId matches.
        /// </summary>
        private ComputerViewModel FindComputer(String computerID)
        {
            foreach (ComputerViewModel computer in FilteredComputers)
            {
                if (computer.EndPointData != null && computer.EndPointData.EndpointId == computerID)
                {
                    return computer;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a lazy, stable ordering over FilteredComputers, descending when IsSortReversed is
        /// set; it does not run until Sort calls ToList.
        /// </summary>
        private IEnumerable<ComputerViewModel> SortBy<TKey>(Func<ComputerViewModel, TKey> keySelector)
        {
            if (IsSortReversed)
            {
                return Enumerable.OrderByDescending(FilteredComputers, keySelector);
            }

            return Enumerable.OrderBy(FilteredComputers, keySelector);
        }

        /// <summary>
        /// Reorders FilteredComputers in place with Move, so bound views see moves rather than a
        /// replaced collection. Lists of fewer than two items and the None order are left as they
        /// are.
        /// </summary>
        private void Sort()
        {
            if (FilteredComputers.Count < 2)
            {
                return;
            }

            IEnumerable<ComputerViewModel> sorted;
            switch (_sortSelection)
            {
                case SortOrder.Computer:
                    sorted = SortBy(c => c.DisplayName);
                    break;

                case SortOrder.State:
                    // State and install columns sort by their display text.
                    sorted = SortBy(c => c.PowerState);
                    break;

                case SortOrder.PCmover:
                    sorted = SortBy(c => c.CurrentInstallState);
                    break;

                case SortOrder.Group:
                    sorted = SortBy(c => c.GroupName);
                    break;

                default:
                    // no sort needed
                    return;
            }

            // This is O(n^2), but n will always be very small and move is the only
            // sensible way to reorder an ObservableCollection
            var list = sorted.ToList();
            // ToList fixes the target order before any Move, since the lazy query reads
            // FilteredComputers itself. Each item then moves to the next slot: [C, A, B] by name
            // becomes [A, C, B] when A moves from 1 to 0, then [A, B, C] when B moves from 2 to 1,
            // and C stays at 2.
            int index = 0;
            foreach (var item in list)
            {
                FilteredComputers.Move(FilteredComputers.IndexOf(item), index++);
            }
        }
    }
}
