/*
 * Base class for a client engine that drives a live migration service over a WCF control channel
 * (ControlInterface), caches the service's answers in properties and announces changes through the
 * Prism event aggregator. ConnectToPcmoverServiceAsync must succeed first: it connects,
 * initializes with retries and publishes readiness, and most other calls go straight to
 * ControlInterface and assume that channel exists. Transfer setup then runs through activity
 * clients (connection and receiver), whose handles feed the role, connection and transfer calls.
 * PrepareCustomizationAsync loads the customization data on a worker thread in a fixed order.
 * Shutdown requests and communication failures each end in a ShutdownEvent, and each of those
 * paths acts only on its first occurrence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Popups;
using Elretra.Tools.Helpers;
using Elretra.Pcmover.Edition;
using Elretra.Pcmover.ClientEngine;
using ClientEngineModule.Infrastructure;
using Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.BrandUi;
using PCmover.Infrastructure.Events;
using Prism.Events;
using Elretra.Service.Contracts;
using System.ComponentModel;
using PCmover.Infrastructure.EngineEvents;
using ClientEngineModule.Infrastructure.Properties;
using System.Windows;

namespace ClientEngineModule.Infrastructure
{
    /// <summary>
    /// The generic proxy type must implement both the control contract and WCF's
    /// ICommunicationObject, so channel-level state is available alongside the service calls.
    /// </summary>
    public abstract class PcmoverEngineLive<ControlClient> : PcmoverClientEngine<ControlClient> where ControlClient : IPcmoverControl, ICommunicationObject
    {
        #region Declarations

        // Shared Interface
        public bool IsLive { get; } = true;
        // Shared Properties
        public IUnityContainer Container { get; }
        public IEngineParameters EngineParameters { get; }
        public IEventAggregator EventAggregator { get; }
        public string CertificateName { get; set; }
        public abstract string DefaultCertificateName { get; }
        public abstract bool IsThisMachineAppInventoryComplete { get; }
        public abstract NetworkStatsData NetworkStats { get; }
        public IEnumerable<CategoryDefinition> CloudCategories { get; protected set; }
        public string CloudToken { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }
        public TaskAlertData InteractiveDoneAlert { get; set; }
        /// <summary>
        /// Connected here means only that a control interface exists. It does not check the channel
        /// state, which ControlProxyState reports.
        /// </summary>
        public bool IsConnected { get { return HasControlInterface; } }
        public bool IsRebooting { get; protected set; }
        public bool IsScript { get; protected set; }
        LicenseInfo _license = null;
        /// <summary>
        /// Created lazily, so reads never return null. Assigning null, as ResetState does, makes
        /// the next read build a fresh empty LicenseInfo.
        /// </summary>
        public LicenseInfo License
        {
            get
            {
                if (_license == null)
                {
                    _license = new LicenseInfo();
                }
                return _license;
            }
            set
            {
                _license = value;
            }
        }
        IEnumerable<NetworkInfo> _networkInfos = null;
        /// <summary>
        /// Fetched once from the service and then cached. While no control interface exists it
        /// returns null and tries again on the next read. ResetState does not clear this cache.
        /// </summary>
        public IEnumerable<NetworkInfo> NetworkInfos
        {
            get
            {
                if ((_networkInfos == null) && HasControlInterface)
                {
                    _networkInfos = ControlInterface.GetNetworkInfos();
                }
                return _networkInfos;
            }
        }
        public MachineData OtherMachine { get; set; }
        public PolicyData Policy { get; protected set; }
        /// <summary>
        /// Queried from the service on every read and never cached. With no control interface it
        /// reports None.
        /// </summary>
        public RebootPendingReasons RebootPending
        {
            get
            {
                if (HasControlInterface)
                {
                    return ControlInterface.CheckRebootPending();
                }
                else
                {
                    return RebootPendingReasons.None;
                }
            }
        }
        public SecurityProductsData SecurityProducts { get; protected set; }
        public IEnumerable<DriveSpaceData> ThisMachineDriveSpace { get; protected set; }
        public int TransferMethodHandle { get; set; }
        public DateTime UndoTime { get; protected set; }
        bool _UseSSL = false;
        /// <summary>
        /// The policy's SSL flags override the stored value: if any flag other than UseSSL itself
        /// is set, the result is true. Flags holding only UseSSL fall through to _UseSSL. A missing
        /// policy makes the lifted comparison false, so the stored value is used.
        /// </summary>
        public bool UseSSL
        {
            get
            {
                if ((Policy?.Connection?.Network?.SslFlags & ~SSLFlags.UseSSL) > 0)
                {
                    return true;
                }
                else
                {
                    return _UseSSL;
                }
            }
            set
            {
                _UseSSL = value;
            }
        }
        public VersionInfo Version { get; protected set; }
        /// <summary>
        /// Without a proxy object the state is inferred: Faulted when there is no control
        /// interface, and Opened when one exists by other means.
        /// </summary>
        public CommunicationState ControlProxyState
        {
            get
            {
                if (PcmoverControlProxy == null)
                {
                    if (!HasControlInterface)
                    {
                        return CommunicationState.Faulted;
                    }
                    else
                    {
                        return CommunicationState.Opened;
                    }
                }
                return PcmoverControlProxy.State;
            }
        }
        public bool IsRemoteUI { get; protected set; }
        TransferStage _transferStage;
        /// <summary>
        /// Traces and publishes TransferStageChanged only when the value actually changes, so
        /// assigning the same stage again is silent.
        /// </summary>
        public TransferStage TransferStage
        {
            get
            {
                return _transferStage;
            }
            set
            {
                if (_transferStage != value)
                {
                    _transferStage = value;
                    Ts.TraceInformation($"TransferStage = {value}");
                    EventAggregator.GetEvent<TransferStageChanged>().Publish(value);
                }
            }
        }
        Settings _settings = null;
        /// <summary>
        /// Created lazily like License. The constructor seeds three feature flags into it.
        /// </summary>
        public Settings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Settings();
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }
        protected AppInventoryAmount _thisAppInvAmountRequirement;
        /// <summary>
        /// Changing the requirement immediately reruns the app inventory through the subclass,
        /// while assigning the same value only traces. ResetState writes the backing field
        /// directly, so a reset does not start a run.
        /// </summary>
        public AppInventoryAmount ThisMachineAppInventoryRequirement
        {
            get
            {
                return _thisAppInvAmountRequirement;
            }
            set
            {
                if (_thisAppInvAmountRequirement != value)
                {
                    Ts.TraceInformation($"Changing ThisMachineAppInventoryRequirement from {_thisAppInvAmountRequirement} to {value}");
                    _thisAppInvAmountRequirement = value;
                    RunThisMachineAppInventory();
                }
                else
                {
                    Ts.TraceInformation($"Keeping ThisMachineAppInventoryRequirement as {value}");
                }
            }
        }
        protected bool _thisMachineIsOld = true;
        /// <summary>
        /// Derives the inventory requirement. An old machine gets Unknown, and so does a new
        /// machine whose handle equals OtherMachine's handle. Any other new machine gets Set. The
        /// nested assignment then starts an inventory if the requirement changed.
        /// </summary>
        public bool ThisMachineIsOld
        {
            get
            {
                return _thisMachineIsOld;
            }
            set
            {
                if (_thisMachineIsOld != value)
                {
                    Ts.TraceInformation($"Changing ThisMachineIsOld to {value}");
                    _thisMachineIsOld = value;
                    if (value)
                    {
                        ThisMachineAppInventoryRequirement = AppInventoryAmount.Unknown;
                    }
                    else
                    {
                        if ((OtherMachine != null) && (ThisMachine != null) && (OtherMachine.Handle == ThisMachine.Handle))
                        {
                            ThisMachineAppInventoryRequirement = AppInventoryAmount.Unknown;
                        }
                        else
                        {
                            ThisMachineAppInventoryRequirement = AppInventoryAmount.Set;
                        }
                    }
                }
                else
                {
                    Ts.TraceInformation($"Keeping ThisMachineIsOld as {value}");
                }
            }
        }
        public double TotalTransferSize { get; set; } = 0;
        public TimeSpan TotalTransferTime { get; private set; } = TimeSpan.Zero;
        /// <summary>
        /// Holds the folder groups built by CreateFolderList. The Documents, Pictures, Music, Video
        /// and Other properties read from it and return null until its Groups exist.
        /// </summary>
        protected DiskCategoryManager _diskCategoryManager = new DiskCategoryManager();
        public AppInventoryStatus ThisAppInvStatus { get; } = new AppInventoryStatus();
        TransferProgressInfo _transferInfo = null;
        public TransferProgressInfo TransferInfo
        {
            get
            {
                if (_transferInfo == null)
                {
                    _transferInfo = new TransferProgressInfo();
                }
                return _transferInfo;
            }
            set
            {
                _transferInfo = value;
            }
        }
        public GroupInfo DocumentsGroup { get { return _diskCategoryManager.Groups?[GroupType.Documents]; } }
        public GroupInfo PicturesGroup { get { return _diskCategoryManager.Groups?[GroupType.Pictures]; } }
        public GroupInfo MusicGroup { get { return _diskCategoryManager.Groups?[GroupType.Music]; } }
        public GroupInfo VideoGroup { get { return _diskCategoryManager.Groups?[GroupType.Video]; } }
        public GroupInfo OtherGroup { get { return _diskCategoryManager.Groups?[GroupType.Other]; } }
        protected List<ApplicationInfo> _applicationList = null;
        /// <summary>
        /// Filters out anonymous system profiles on every read. It relies on _applicationList being
        /// non-null, which both the constructor and ResetState ensure.
        /// </summary>
        public IEnumerable<ApplicationInfo> ApplicationList
        {
            get
            {
                return _applicationList.Where(a => a.Data.AppType != AppProfileType.AnonymousSystem);
            }
        }
        public DriveData Drives { get; protected set; }
        public List<FileFilter> FileFilters { get; set; }
        public MigrationItemsOption MigrationItems { get; protected set; }
        /// <inheritdoc cref="PCmover.Infrastructure.IPCmoverEngine"/>
        public MigrationItemsOption MigrationItemsSelection
        {
            get
            {
                return MigrationItems;
            }
            // The new selection is applied through the service. MigrationItems changes only if the
            // service reports Success, so a failed set leaves the getter returning the old value.
            set
            {
                ChangeMigrationItems(value);
            }
        }
        public MiscSettingsData MiscSettingsData { get; protected set; }
        public UserMappings Users { get; protected set; }
        /// <summary>
        /// Serial number by default
        /// </summary>
        public string ConnectionId
        {
            // A ConnectionId in the engine parameters wins. Otherwise the license serial number is
            // used, or an empty string when that is null. License itself is never null here
            // because its getter creates one.
            get
            {
                if (!string.IsNullOrEmpty(EngineParameters.ConnectionId))
                {
                    return EngineParameters.ConnectionId;
                }
                return License.SerialNumber ?? "";
            }
        }
        /// <summary>
        /// Handle of the first connection-responder activity that is not stopping, or 0 when there
        /// is none. The connection calls below pass this value straight to the service.
        /// </summary>
        protected int ConnectionHandle
        {
            get
            {
                var client = FindConnectionActivity();
                if (client != null)
                {
                    return client.Handle;
                }
                return 0;
            }
        }
        public int CustomizeTaskHandle { get; set; }
        // Use the one computed by PCmover.Edition instead
        protected PcmoverEditionId EditionId { get { return PcmEditionInfo.CurrentInfo.EditionId; } }
        public int TransferTaskHandle
        {
            get
            {
                return _transferTaskHandle;
            }
            set
            {
                _transferTaskHandle = value;
            }
        }
        /// <summary>
        /// True when the completed inventory amount is at least the required one, compared by
        /// numeric enum order through AppInventoryAmountAtLeast.
        /// </summary>
        protected bool HasThisMachineAppInvMetRequirement { get { return AppInventoryAmountAtLeast(ThisMachineAppInventoryRequirement, ThisAppInvStatus.Completed); } }
        public bool IsShuttingDown { get; protected set; }
        public int OtherMachineTransferMethodHandle { get; set; }
        public bool OtherMachineReady { get; set; }
        public bool AllowUndo { get; set; } = true;

        // Non-Shared Properties and Declarations
        protected bool _firstConnection = true;
        /// <summary>
        /// Guards the check-and-clear of IsShuttingDown in NewPcmoverState, so FinishShutdown is
        /// queued only once.
        /// </summary>
        protected object _shutdownLock = new object();
        /// <summary>
        /// Guards _receivedShutdownRequest, so ProcessShutdown acts on only the first request.
        /// </summary>
        private object _shutdownRequestLock = new object();
        protected readonly object _thisAppInvLock = new object();

        // Engine Methods and Functions
        public PcmoverEngineLive(IUnityContainer container, IEventAggregator eventAggregator, IEngineParameters engineParameters, IClientEngineCallback callback, LlTraceSource ts) : base(ts)
        {
            Container = container;
            EngineParameters = engineParameters;
            EventAggregator = eventAggregator;
            _callback = callback;
            // When the settings are absent, SSL defaults to on and the certificate name to empty.
            // Policy flags can still force UseSSL on.
            UseSSL = ConfigHelper.GetBoolSetting("UseSSL", true);
            CertificateName = ConfigHelper.GetStringSetting("CertificateName", string.Empty);

            _applicationList = new List<ApplicationInfo>();

            // Default feature switches, stored in the lazily created Settings.
            Settings["IsFilesBasedEnabled"] = true;
            Settings["IsIAEnabled"] = true;
            Settings["IsUAEnabled"] = false;
            

            FileFilters = new List<FileFilter>();

            // Communication failures use Prism's default publisher-thread delivery, while shutdown
            // requests are delivered on the UI thread.
            eventAggregator.GetEvent<CommunicationExceptionEvent>().Subscribe(OnCommunicationExceptionEvent);
            eventAggregator.GetEvent<ProcessShutdownRequest>().Subscribe(ProcessShutdown, ThreadOption.UIThread);
        }
        protected IClientEngineCallback _callback;
        public abstract void RunThisMachineAppInventory();
        /// <summary>
        /// Returns the engine to its pre-connection state. It clears the activity clients and every
        /// task, machine and transfer-method handle, and drops the cached machine data.
        /// _applicationList and FileFilters are replaced with empty lists rather than null, so
        /// readers need no null checks.
        /// </summary>
        protected virtual void ResetState()
        {
            ActivityClients.Clear();
            ThisMachine = null;
            TransferTaskHandle = 0;
            _fillTaskHandle = 0;
            _srcMachineHandle = 0;
            _dstMachineHandle = 0;
            _selfTransferMethodHandle = 0;
            TransferMethodHandle = 0;
            ConnectionInfo = null;
            CustomizeTaskHandle = 0;
            OtherMachine = null;
            // The backing fields are written directly, so the reset neither traces nor reruns the
            // app inventory.
            _thisMachineIsOld = true;
            _thisAppInvAmountRequirement = AppInventoryAmount.None;
            _applicationList = new List<ApplicationInfo>();
            _diskCategoryManager.Reset();
            ThisMachineDriveSpace = null;
            Drives = null;
            MiscSettingsData = null;
            Users = null;
            // License and TransferInfo recreate themselves lazily on their next read.
            License = null;
            TransferInfo = null;
            FileFilters = new List<FileFilter>();
        }
        #region Disk space
        /// <returns>A new task running the msgbox</returns>
        public async Task<MessageBoxResult> DisplayEarlierVersionMessageAsync(string formatString, WindowsVersionData srcWindowsVersion,
                WindowsVersionData destWindowsVersion)
        {
            // The format string receives the source version as {0} and the destination version as
            // {1}.
            var versionMessage = string.Format(formatString, srcWindowsVersion.VersionString, destWindowsVersion.VersionString);
            // Waits for the modal box to close and casts its integer result to MessageBoxResult.
            return (MessageBoxResult)await new WPFMessageBox(Container, EventAggregator, versionMessage, Resources.ERROR, 4u, 0u, 0, null, true, null, null).DoModalAsync();
        }
        /// <summary>
        /// Traces the text, shows a modal box and returns the button result.
        /// </summary>
        protected async Task<int> DisplayMessageAsync(string message)
        {
            Ts.TraceCaller(message);
            return await new WPFMessageBox(Container, EventAggregator, message, "PCmover", 0u, 0u, 0, null, true, null, null).DoModalAsync();
        }
        #endregion
        #region Engine methods
        #region Initialization and shutdown
        /// <summary>
        /// Creates the callback before any binding, then loops: connect if needed, initialize, and
        /// disconnect on failure. A failed initialization repeats only when it set
        /// _retryInitialization. Any exception disconnects with the exception's message and counts
        /// as a failure.
        /// </summary>
        public async Task<bool> ConnectToPcmoverServiceAsync()
        {
            Ts.TraceInformation("PCmover contracts namespace = http://contracts.example/services/contracts/v2.0080");
            Ts.TraceInformation("Download Manager contracts namespace = http://contracts.example/services/downloadcontracts/v2.0080");

            // Create a callback to use when binding 
            CreatePcmoverControlCallback();
            bool initialized = false;
            try
            {
                do
                {
                    // Cleared on each pass, so only a retry requested during this attempt's
                    // initialization repeats the loop.
                    _retryInitialization = false;
                    if (!HasControlInterface)
                    {
                        // A failed connection leaves the loop at once with initialized still
                        // false, without calling DisconnectServiceAsync.
                        if (!await MakeConnectionAsync())
                        {
                            break;
                        }
                    }
                    // Ok, now we are talking to the PCmover.Service.exe process
                    initialized = await DoInitializeAsync();
                    if (!initialized)
                    {
                        if (_retryInitialization)
                        {
                            // On a retry the client disconnects without a message and pauses one
                            // second before reconnecting. Otherwise it disconnects with
                            // _initErrorMessage and stops.
                            await DisconnectServiceAsync();
                            await Task.Delay(1000);
                        }
                        else
                        {
                            await DisconnectServiceAsync(_initErrorMessage);
                        }
                    }
                } while ((!initialized) && (_retryInitialization));
                Ts.TraceCaller($"Initialized: {initialized}, First Connection: {_firstConnection}");
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex);
                await DisconnectServiceAsync(ex.Message);
                initialized = false;
            }
            // The first successful connection is announced as ClientEngineIsReady and later ones
            // as EngineReinitializedEvent. The payload is ServiceData on success and null on
            // failure. A failed first attempt keeps _firstConnection true, so the next try is
            // still treated as the first.
            if (_firstConnection)
            {
                EventAggregator.GetEvent<ClientEngineIsReady>().Publish(initialized ? ServiceData : null);
            }
            else
            {
                EventAggregator.GetEvent<EngineReinitializedEvent>().Publish(initialized ? ServiceData : null);
            }
            if (initialized)
            {
                _firstConnection = false;
                // A successful reconnect ends any reboot in progress.
                IsRebooting = false;
            }

            return initialized;
        }

        /// <summary>
        /// Lists the drives whose free space cannot hold the requirement plus 10 GiB of headroom.
        /// Drive space is fetched once and cached until ResetState. Drives are matched
        /// case-insensitively, and drives that are not known or have a zero requirement are
        /// skipped.
        /// </summary>
        public IEnumerable<DriveSpaceAndNeeded> DetermineInsufficientDiskSpace(IEnumerable<DriveSpaceRequired> requiredList)
        {
            if (ThisMachineDriveSpace == null)
            {
                ThisMachineDriveSpace = ControlInterface.MachineGetDriveSpace(ThisMachine.Handle);
            }
            List<DriveSpaceAndNeeded> insufficients = new List<DriveSpaceAndNeeded>();
            // 10 × 1024³ = 10,737,418,240 bytes.
            var padding = (ulong)(Math.Pow(1024, 3) * 10ul); // 10 GB
            foreach (var required in requiredList)
            {
                var ds = ThisMachineDriveSpace?.FirstOrDefault(d => string.Compare(d.Drive, required.Drive, true) == 0);
                if (ds != null)
                {
                    // Example: 5 GiB required on a drive with 12 GiB free gives 15 GiB, which is
                    // more than 12 GiB, so the drive is reported. The reported Required value
                    // excludes the padding.
                    var req2 = required.Required + padding;
                    if ((required.Required > 0) && (req2 > ds.FreeBytes))
                    {
                        insufficients.Add(new DriveSpaceAndNeeded() { Drive = required.Drive, Required = required.Required, Available = ds.FreeBytes });
                    }
                }
            }

            return insufficients;
        }


        #endregion
        #region Basic engine functions
        /// <summary>
        /// True when the controller has any value for the property. A null from the service counts
        /// as absent.
        /// </summary>
        public bool CheckControllerProperty(string prop)
        {
            return GetControllerProperty(prop) != null;
        }

        public string GetControllerProperty(string property)
        {
            return ControlInterface.GetControllerProperty(property);
        }

        public string GetPublicProperty(string property)
        {
            return ControlInterface.GetPublicProperty(property);
        }

        /// <summary>
        /// Repeats validation while the service says proxy credentials are needed and the popup
        /// handler completes the TaskCompletionSource with true. If the handler answers false, the
        /// info is returned still marked ProxyPopupCredentialsNeeded.
        /// </summary>
        public async Task<SerialNumberInfo> GetSerialNumberInfoAsync(string serialNumber, int validationType, string subEditionId)
        {
            SerialNumberInfo info;
            do
            {
                info = ControlInterface.GetSerialNumberInfo(serialNumber, validationType, subEditionId);
                if (info.Result == SerialNumberInfoResult.ProxyPopupCredentialsNeeded)
                {
                    // Completed by the credentials popup subscriber. The loop waits here until
                    // that subscriber answers.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    var credentialsData = new ProxyCredentialsData() { ReplyHandle = -1, ProxyServer = info.ProxyUrl, Tcs = tcs };
                    EventAggregator.GetEvent<ShowProxyCredentialsPopupEvent>().Publish(credentialsData);
                    if (await tcs.Task)
                    {
                        continue;
                    }
                }
                break;
            } while (true);
            return info;
        }

        /// <summary>
        /// Uses the current edition's validation type and sub-edition id.
        /// </summary>
        public Task<SerialNumberInfo> GetSerialNumberInfoAsync(string serialNumber)
        {
            return GetSerialNumberInfoAsync(serialNumber, PcmEditionInfo.CurrentInfo.ValidateType, PcmEditionInfo.CurrentInfo.EditionId.SubEditionId);
        }

        #endregion

        /// <summary>
        /// Asks the service to apply the selection to the customization task. The local
        /// MigrationItems copy changes only on Success, and the service result, which may be null,
        /// is returned either way.
        /// </summary>
        public CustomizationData ChangeMigrationItems(MigrationItemsOption migItems)
        {
            var ret = ControlInterface.TaskChangeMigrationItems(CustomizeTaskHandle, migItems);
            if (ret != null && ret.Result == CustomizationResult.Success)
            {
                MigrationItems = migItems;
            }
            return ret;
        }
        /// <summary>
        /// Locks the shared ActivityClients list during the search. An activity that is stopping is
        /// treated as absent.
        /// </summary>
        protected ActivityClient FindActivityNotStopping(ActivityType type)
        {
            lock (ActivityClients)
            {
                return ActivityClients.Find(c => c.Type == type && !c.IsStopping);
            }
        }
        private ActivityClient FindConnectionActivity()
        {
            return FindActivityNotStopping(ActivityType.ConnectionResponder);
        }
        /// <summary>
        /// Reuses a live connection activity if one exists. When resuming, it rebuilds the client
        /// from the activity the service already holds and returns null if there is none. It then
        /// replays a Connected event into the control callback for every connection of every
        /// candidate. Otherwise it creates a new activity advertised under ConnectionId.
        /// </summary>
        public ConnectionActivityClient StartConnectionActivity(ConnectionActivityClient.ConnectionReadyDelegate connectionReadyDelegate = null)
        {
            if (FindConnectionActivity() is ConnectionActivityClient client)
            {
                // return the existing Connection Activity
            }
            else
            {
                if (IsResuming)
                {
                    var activityInfo = ServiceData.GetActivity(ActivityType.ConnectionResponder);
                    if (activityInfo == null)
                    {
                        return null;
                    }
                    client = new ConnectionActivityClient(this, connectionReadyDelegate);
                    client.Resume(ActivityType.ConnectionResponder, activityInfo);
                    var candidates = ControlInterface.GetConnectionCandidates(client.Handle);
                    if (candidates != null)
                    {
                        foreach (var candidate in candidates)
                        {
                            foreach (var connectionInfo in candidate.Connections)
                            {
                                PcmoverControlCallback.OnConnectionEvent(client.Handle, connectionInfo, ConnectionEvent.Connected);
                            }
                        }
                    }
                }
                else
                {
                    client = new ConnectionActivityClient(this, connectionReadyDelegate);
                    ConnectionActivityParameters connectionParams = new ConnectionActivityParameters()
                    {
                        DiscoveryId = ConnectionId
                    };
                    client.Start(ControlInterface.CreateConnectionActivity(connectionParams));
                }
            }
            // Any returned client, whether new or reused, moves the stage to ConnectionWait.
            if (client != null)
            {
                TransferStage = TransferStage.ConnectionWait;
            }
            return client;
        }
        /// <summary>
        /// Receiver progress is republished as ReceiverProgressChanged, and activity changes go to
        /// OnReceiverActivityChanged, which picks up the transfer task handle.
        /// </summary>
        private ActivityClient CreateReceiverActivityClient()
        {
            var client = new ActivityClient(this);
            client.OnProgressCallback += (activityInfo, progressInfo) => { EventAggregator.GetEvent<ReceiverProgressChanged>().Publish(progressInfo); };
            client.OnActivityChangedCallback += OnReceiverActivityChanged;
            return client;
        }
        /// <summary>
        /// Assumes that a connection to the other machine has been established and has not changed
        /// </summary>
        /// <returns></returns>
        public ActivityClient StartReceiverActivity()
        {
            // The lookup is by type only, so an existing receiver is returned even if it is
            // stopping. Resuming without a receiver activity on the service side returns null.
            var client = ActivityClients.FindByActivityType(ActivityType.Receiver);
            if (client == null)
            {
                if (IsResuming)
                {
                    var activityInfo = ServiceData.GetActivity(ActivityType.Receiver);
                    if (activityInfo == null)
                    {
                        return null;
                    }
                    client = CreateReceiverActivityClient();
                    client.Resume(ActivityType.Receiver, activityInfo);
                }
                else
                {
                    client = CreateReceiverActivityClient();
                    ConnectionActivityParameters connectionParams = new ConnectionActivityParameters()
                    {
                        DiscoveryId = ConnectionId
                    };
                    // The new receiver activity is created on the current TransferMethodHandle,
                    // which must already be set.
                    client.Start(ControlInterface.CreateReceiverActivity(TransferMethodHandle));
                }
            }
            return client;
        }
        /// <summary>
        /// Available after creating Connection Activity
        /// </summary>
        public IEnumerable<ConnectionCandidate> GetConnectionCandidates()
        {
            // With no connection activity, ConnectionHandle is 0, and the service receives that
            // value.
            return ControlInterface.GetConnectionCandidates(ConnectionHandle);
        }
        /// <summary>
        /// Available after creating Connection Activity
        /// </summary>
        public bool AddMachine(ConnectionInfo connectionInfo)
        {
            return ControlInterface.AddMachine(ConnectionHandle, connectionInfo);
        }
        /// <summary>
        /// Assumes connection has been established. Sends role request to other machine
        /// </summary>
        public bool SetRolesAsync(ConnectionInfo connectionInfo, TransferRole transferRole)
        {
            // The local machine requests the opposite of the role given to the other machine. If
            // the other machine becomes Source, this one asks to be Destination, and the reverse.
            CommandRole localRequestedRole = (transferRole == TransferRole.Source) ? CommandRole.Destination : CommandRole.Source;
            return ControlInterface.SetRoles(ConnectionHandle, connectionInfo, localRequestedRole, transferRole);
        }

        /// <summary>
        /// Assumes the Fill Task has already been created
        /// </summary>
        public bool PrepareConnectionForTransfer(ConnectionInfo connectionInfo)
        {
            // Records only the other machine's friendly name. The stage moves to
            // PrepareTransferWait before the service call, whatever that call returns.
            OtherMachine = new MachineData() { FriendlyName = connectionInfo.MachineInfo.FriendlyName };
            TransferStage = TransferStage.PrepareTransferWait;
            return ControlInterface.PrepareConnectionForTransfer(ConnectionHandle, connectionInfo);
        }

        /// <summary>
        /// Reads the last ready transfer-method handle from the controller properties; if it is
        /// absent, nothing changes. Otherwise the handle is stored and ConnectionInfo becomes that
        /// method's connection, or null when the service has no data for it.
        /// </summary>
        public void RetrieveTransferMethodHandle()
        {
            int? tmh = PcmoverProperties.GetNullableInt(GetControllerProperty(ServiceControllerProperties.Service_LastReadyTmhProperty));
            if (tmh == null)
            {
                return;
            }
            TransferMethodData tmd = GetTransferMethodData(tmh.Value);
            TransferMethodHandle = tmh.Value;
            ConnectionInfo = tmd?.Connection;
        }

        public TransferMethodData GetTransferMethodData(int transferMethodHandle)
        {
            return ControlInterface.GetTransferMethodData(transferMethodHandle);
        }

        public SslInfo GetSslInfo(int networkTransferMethodHandle)
        {
            return ControlInterface.GetSslInfo(networkTransferMethodHandle);
        }

        public SslInfo GetConnectionSslInfo(ConnectionInfo connectionInfo)
        {
            return ControlInterface.GetConnectionSslInfo(ConnectionHandle, connectionInfo);
        }

        public void RetrieveMiscSettings()
        {
            // Reads the settings of the current customization task, passing the current UI culture
            // name.
            MiscSettingsData = ControlInterface.TaskGetMiscSettings(CustomizeTaskHandle, CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Without a customization task, Users is cleared. Otherwise it loads the regular-user
        /// mappings and fills the source and destination machine handles from the task data if
        /// either is still 0. It then traces each mapping and each account left unused on the new
        /// machine.
        /// </summary>
        public void RetrieveUsers()
        {
            if (CustomizeTaskHandle == 0)
            {
                Users = null;
                return;
            }
            Users = TaskGetUserMappings(CustomizeTaskHandle, true);
            if (Users != null)
            {
                if ((_srcMachineHandle == 0) || (_dstMachineHandle == 0))
                {
                    var taskData = GetTaskData(CustomizeTaskHandle);
                    if (taskData != null)
                    {
                        _srcMachineHandle = taskData.SourceMachineHandle;
                        _dstMachineHandle = taskData.DestMachineHandle;
                    }
                }
                if (Users.Mappings != null)
                {
                    Ts.TraceVerbose($"{Users.Mappings.Count()} user mappings:");
                    foreach (var m in Users.Mappings)
                    {
                        // Mappings with no old account are not traced.
                        if (m.Old != null)
                        {
                            Ts.TraceVerbose(NameForLogging(m.Old) + " => " + NameForLogging(m.New));
                        }
                    }
                }
                if (Users.UnusedOnNew != null)
                {
                    var c = Users.UnusedOnNew.Count();
                    if (c > 0)
                    {
                        Ts.TraceVerbose($"{c} unused on new");
                        foreach (var u in Users.UnusedOnNew)
                        {
                            Ts.TraceVerbose(NameForLogging(u));
                        }
                    }
                }
            }
        }
        protected string NameForLogging(UserDetail user)
        {
            // Formats the account name followed by the display name in parentheses, or the text
            // "null" for a missing user.
            return user == null ? "null" : (user.AccountName + " (" + user.DisplayName + ")");
        }

        protected PcmTaskData GetTaskData(int taskHandle)
        {
            return ControlInterface.GetTaskData(taskHandle);
        }

        CancellationTokenSource _customizationTokenSource = null;
        /// <summary>
        /// Only one preparation may run: an existing token source or a missing fill task makes the
        /// call return quietly. The steps run on a worker thread in a fixed order, with
        /// cancellation checked between steps. At the end the method publishes
        /// ReadyForCustomizationEvent.
        /// </summary>
        public async Task PrepareCustomizationAsync()
        {
            if (_customizationTokenSource != null)
            {
                Ts.TraceCaller("Cannot prepare customization. TokenSource already set");
                return;
            }
            if (_fillTaskHandle == 0)
            {
                Ts.TraceCaller("No fill task");
                return;
            }

            _customizationTokenSource = new CancellationTokenSource();
            var ct = _customizationTokenSource.Token;
            _customizationTask = Task.Run(async () =>
            {
                Ts.TraceCaller(TraceEventType.Verbose, "Preparing customization");
                ct.ThrowIfCancellationRequested();
                await ExpandSnapshotAsync();

                ct.ThrowIfCancellationRequested();
                // Set only after the snapshot is expanded. RetrieveMiscSettings and RetrieveUsers
                // read CustomizeTaskHandle, so it must be set before them.
                CustomizeTaskHandle = _fillTaskHandle;
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve misc settings");
                RetrieveMiscSettings();
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve migration items");
                RetrieveMigrationItems();
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve drives");
                RetrieveDrives();
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve disk data");
                if (!RetrieveDiskData())
                {
                    // A failed disk-data step aborts the preparation as a general failure, which
                    // RunCustomizationTask reports with a message box.
                    throw new Exception("Error retrieving disk data");
                }
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve application list");
                await RetrieveApplicationListAsync();
                ct.ThrowIfCancellationRequested();
                // Saves an applications report named ApplicationsDefault right after the list is
                // loaded, before users and filters are retrieved.
                _callback.SaveApplicationsReport("ApplicationsDefault");
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve users");
                RetrieveUsers();
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Retrieve file filters");
                RetrieveFileFilters();
                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Deselect dangerous applications");
                await FindDangerousApplicationsAsync(ct);

                ct.ThrowIfCancellationRequested();
                Ts.TraceCaller(TraceEventType.Verbose, "Customization prepared");
                EventAggregator.GetEvent<ReadyForCustomizationEvent>().Publish();


            }, ct);

            // Awaits the worker here, so errors are handled and the state is cleared before this
            // method completes.
            await RunCustomizationTask();
        }
        /// <summary>
        /// Awaits the current customization task and maps its outcome. Cancellation is only traced.
        /// A communication or timeout failure is republished as CommunicationExceptionEvent and
        /// zeroes the fill task handle, so a later PrepareCustomizationAsync returns early.
        /// Anything else shows an error box. The finally block always disposes and clears the token
        /// source and task, which lets PrepareCustomizationAsync run again.
        /// </summary>
        private async Task RunCustomizationTask()
        {
            try
            {
                // Await here wihout timeouts.
                if (_customizationTask != null)
                {
                    await _customizationTask;
                }
                return;
            }
            catch (OperationCanceledException e)
            {
                Ts.TraceException(e);
            }
            catch (SystemException e) when (e is CommunicationException || e is TimeoutException)
            {
                Ts.TraceException(e);
                EventAggregator.GetEvent<CommunicationExceptionEvent>().Publish(e);
                _fillTaskHandle = 0;
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex);
                await DisplayMessageAsync("Unexpected failure customizing Fill Task. Please exit PCmover and try again.");
            }
            finally
            {
                _customizationTokenSource?.Dispose();
                _customizationTokenSource = null;
                _customizationTask = null;
            }
        }
        /// <summary>
        /// Signals cancellation, then waits for the worker to stop at its next check and for
        /// cleanup to run. With nothing running it only clears the fields.
        /// </summary>
        public async Task CancelPrepareCustomizationAsync()
        {
            _customizationTokenSource?.Cancel();
            await RunCustomizationTask();
        }
        /// <summary>
        /// Compares by numeric enum order: the result is true when candidate is at or beyond
        /// target.
        /// </summary>
        public bool AppInventoryAmountAtLeast(AppInventoryAmount target, AppInventoryAmount candidate) { return ((int)target <= (int)candidate); }
        /// <summary>
        /// Builds the disk category groups. Any exception is traced and reported as false instead
        /// of being thrown.
        /// </summary>
        protected bool CreateFolderList(IPCmoverEngine engine)
        {
            try
            {
                _diskCategoryManager.InitGroups(engine);
                _diskCategoryManager.AssignGroups();
                return true;
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex);
                return false;
            }
        }
        protected abstract void CreatePcmoverControlCallback();
        protected abstract Task DisconnectServiceAsync(string message = null);
        /// <summary>
        /// Deletes the task on the service when the handle is nonzero and a connection exists,
        /// clears CustomizeTaskHandle if it named the same task, and zeroes the caller's variable.
        /// Communication and timeout errors are rethrown. Other errors show the generic error box
        /// and leave the caller's handle unchanged.
        /// </summary>
        protected void DeleteTask(ref int taskHandle)
        {
            try
            {
                if ((taskHandle != 0) && (HasControlInterface))
                {
                    ControlInterface.DeleteTask(taskHandle);
                }
                if (taskHandle == CustomizeTaskHandle)
                {
                    CustomizeTaskHandle = 0;
                }
                taskHandle = 0;
            }
            catch (SystemException e) when (e is CommunicationException || e is TimeoutException)
            {
                Ts.TraceException(e);
                throw;
            }
            catch (Exception ex)
            {
                Ts.TraceException(ex);
                HandleException(ex);
            }
        }


        protected abstract Task<bool> DoInitializeAsync();
        protected abstract Task<bool> MakeConnectionAsync();
        /// <summary>
        /// Runs once the service reports Stopped during shutdown. A pending restart clears the
        /// restart flag and reconnects in the background; otherwise the client disconnects.
        /// </summary>
        private void FinishShutdown()
        {
            try
            {
                if (_restarting)
                {
                    _restarting = false;
                    Ts.TraceCaller("Connect to PCmover service for restart");
                    // Not awaited, so this method returns before the reconnection finishes. The
                    // outcome reaches listeners through the readiness events.
                    Task.Run(() => ConnectToPcmoverServiceAsync());
                }
                else
                {
                    DisconnectFromPcmoverService();
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        public abstract void DisconnectFromPcmoverService();

        /// <summary>
        /// Brand-specific text takes precedence. An empty or missing brand string falls back to the
        /// default resources, which may also return null.
        /// </summary>
        public string GetResourceString(string id)
        {
            string ret = BrandResources.GetString(id);
            if (string.IsNullOrEmpty(ret))
            {
                ret = Resources.ResourceManager.GetString(id);
            }
            return ret;
        }
        /// <summary>
        /// This is async void, so callers continue immediately while the error box is shown.
        /// </summary>
        protected async void HandleException(Exception e, [CallerMemberName] string caller = "")
        {
            Ts.TraceException(e, caller);
            await new WPFMessageBox(Container, EventAggregator, Resources.ERROR_UnexpectedEngineException, Resources.ERROR, 0u, 0u, 0, null, false, null, null).DoModalAsync();
        }
        /// <summary>
        /// The resource key is the callback code's name, and its text is formatted with param as
        /// {0}. With no resource, defaultMsg is returned unformatted.
        /// </summary>
        public string LookupMessage(UiCallbackCode code, string param, string defaultMsg)
        {
            var resId = GetResourceString(code.ToString());
            if (!string.IsNullOrEmpty(resId))
            {
                return string.Format(resId, param);
            }
            return defaultMsg;
        }
        /// <summary>
        /// Ignores a repeat of the last state. Stopped during shutdown queues FinishShutdown once.
        /// Every new state is published, and the first change away from Starting completes
        /// _initComplete with the new state.
        /// </summary>
        public void NewPcmoverState(PcmoverState newState)
        {
            if (newState == _lastState)
            {
                return;
            }
            Ts.TraceCaller(newState.ToString());
            // The flag is checked outside the lock and again inside it, so concurrent Stopped
            // notifications queue FinishShutdown only once.
            if (IsShuttingDown && (newState == PcmoverState.Stopped))
            {
                bool doCallback = false;
                lock (_shutdownLock)
                {
                    if (IsShuttingDown)
                    {
                        doCallback = true;
                        IsShuttingDown = false;
                    }
                }
                if (doCallback)
                {
                    // Queued to the thread pool, so this method does not wait for the disconnect
                    // or reconnect.
                    Task.Run(() => FinishShutdown());
                }
            }
            EventAggregator.GetEvent<ServiceStateChanged>().Publish(newState);
            if (_lastState == PcmoverState.Starting)
            {
                // TrySetResult tolerates a source that is already completed, and the null check
                // covers the case where nothing is waiting.
                _initComplete?.TrySetResult(newState);
            }
            _lastState = newState;
        }
        /// <summary>
        /// Completed by NewPcmoverState with the first state reported after Starting.
        /// </summary>
        protected TaskCompletionSource<PcmoverState> _initComplete;
        /// <summary>
        /// The message passed to DisconnectServiceAsync when initialization fails without a retry.
        /// </summary>
        protected string _initErrorMessage;
        protected PcmoverState _lastState;
        /// <summary>
        /// When UAC is denied for starting the Service, the Client should try again
        /// </summary>
        protected bool _retryInitialization;
        #region Commands
        #region Shutdown
        protected int _transferTaskHandle;
        protected bool _monitorConnection;
        protected int _srcMachineHandle;
        protected int _dstMachineHandle;
        protected int _selfTransferMethodHandle;
        /// <summary>
        /// When set, FinishShutdown reconnects instead of disconnecting, and clears the flag.
        /// </summary>
        protected bool _restarting;

        /// <summary>
        /// Acts on only the first shutdown request. It publishes the transfer state, then either
        /// shuts down through ShutdownPcmoverAppAsync when TerminateService is set or just
        /// disconnects. Communication failures are forwarded as CommunicationExceptionEvent, and
        /// disposal errors are traced. ShutdownEvent is published in the finally block, so it fires
        /// after the early return and after exceptions too.
        /// </summary>
        protected async void ProcessShutdown(ShutdownEventArgs obj)
        {
            lock (_shutdownRequestLock)
            {
                if (_receivedShutdownRequest)
                {
                    return;
                }
                _receivedShutdownRequest = true;
            }
            try
            {
                EventAggregator.GetEvent<TransferStateChanged>().Publish(obj.TransferState);
                if (obj.TerminateService)
                {
                    await ShutdownPcmoverAppAsync(true);
                    return;
                }
                DisconnectFromPcmoverService();
            }
            catch (SystemException e) when (e is CommunicationException || e is TimeoutException)
            {
                Ts.TraceException(e);
                OnCommunicationException(e);
            }
            catch (ObjectDisposedException e)
            {
                Ts.TraceException(e);
            }
            finally
            {
                Ts.TraceCaller("Requesting shutdown");
                EventAggregator.GetEvent<ShutdownEvent>().Publish();
            }
        }
        /// <summary>
        /// Shuts down the PCmover service. The terminateService parameter controls whether the Service itself also terminates.
        /// </summary>
        public abstract Task ShutdownPcmoverAppAsync(bool terminateService);
        #endregion
        #region Communications Exception
        /// <summary>
        /// Set once under _shutdownRequestLock and never reset in this class, so later shutdown
        /// requests are ignored for the object's lifetime.
        /// </summary>
        private bool _receivedShutdownRequest;
        /// <summary>
        /// Routes communication failures through the event aggregator, so they reach
        /// OnCommunicationExceptionEvent.
        /// </summary>
        public override void OnCommunicationException(Exception ex)
        {
            EventAggregator.GetEvent<CommunicationExceptionEvent>().Publish(ex);
        }
        /// <summary>
        /// Handles only the first communication failure, and later ones are traced as redundant. It
        /// waits for the user to dismiss the message, then marks the transfer Failed, stops the
        /// connection monitor and publishes ShutdownEvent. IsLive is fixed to true in this class,
        /// so the first check passes here.
        /// </summary>
        private async void OnCommunicationExceptionEvent(Exception ex)
        {
            if (!IsLive)
            {
                return;
            }
            if (_handledCommEx)
            {
                Ts.TraceCaller("Redundant event");
            }
            else
            {
                _handledCommEx = true;
                Ts.TraceCaller("Posting communication exception message");
                await DisplayMessageAsync("Communications with PCmover service on " + HostName + " lost, exiting...");
                EventAggregator.GetEvent<TransferStateChanged>().Publish(TransferStateEnum.Failed);
                StopConnectionMonitor();
                Ts.TraceCaller("Posting shutdown request");
                EventAggregator.GetEvent<ShutdownEvent>().Publish();
            }
        }

        /// <summary>
        /// Set on the first communication failure and never cleared in this class.
        /// </summary>
        private bool _handledCommEx;
        private Thread _connectionMonitorThread;
        protected AutoResetEvent _stopMonitorEvent;

        /// <summary>
        /// Starts a dedicated thread that runs the subclass's ConnectionMonitorThread. The
        /// _monitorConnection flag and the auto-reset event are the stop signals that
        /// StopConnectionMonitor sets.
        /// </summary>
        protected void RunConnectionMonitor()
        {
            _stopMonitorEvent = new AutoResetEvent(false);
            _monitorConnection = true;
            _connectionMonitorThread = new Thread(ConnectionMonitorThread);
            _connectionMonitorThread.Start();
        }
        protected abstract void ConnectionMonitorThread();
        /// <summary>
        /// Clears the flag before signalling the event. The null check covers a monitor that was
        /// never started.
        /// </summary>
        protected void StopConnectionMonitor()
        {
            _monitorConnection = false;
            _stopMonitorEvent?.Set();
        }
        #endregion
        #region Customization
        /// <summary>
        /// Zero means there is no fill task. PrepareCustomizationAsync then declines to run, and
        /// RunCustomizationTask sets the handle back to zero after a communication failure.
        /// </summary>
        protected int _fillTaskHandle = 0;
        private Task _customizationTask = null;
        protected abstract Task ExpandSnapshotAsync();
        public abstract Task RetrieveApplicationListAsync();

        public abstract bool RetrieveDiskData();

        public abstract void RetrieveDrives();

        public abstract void RetrieveFileFilters();

        public abstract void RetrieveMigrationItems();

        protected abstract Task FindDangerousApplicationsAsync(CancellationToken ct);

        #endregion
        #endregion
        #endregion
        #region Undo
        /// <summary>
        /// Implemented by subclasses. RetrieveUsers calls it with regularUsersOnly set to true.
        /// </summary>
        public abstract UserMappings TaskGetUserMappings(int taskHandle, bool regularUsersOnly);
        #endregion
        /// <summary>
        /// On a Changed notification at phase 10, reads the receiver activity's task handle into
        /// TransferTaskHandle. The call goes through CatchCommEx, labelled with the name of the
        /// receiver-client factory.
        /// </summary>
        private void OnReceiverActivityChanged(ActivityInfo activityInfo, MonitorChangeType change)
        {
            if (change == MonitorChangeType.Changed)
            {
                if (activityInfo.Phase == 10)
                {
                    CatchCommEx(() =>
                    {
                        TransferTaskHandle = ControlInterface.GetActivityTaskHandle(activityInfo.Handle);
                    }, nameof(CreateReceiverActivityClient));
                }
            }
        }

        #endregion
    }
}
