using System;

namespace Elretra.Pcmover.Contracts
{
    // Where two names stand for one value, the callers use both.

    public enum PcmoverState
    {
        /// <summary>
        /// Members have no explicit values, so they number from 0 in declaration order; inserting
        /// one shifts every value after it.
        /// </summary>
        NotStarted,
        Idle,
        Initializing,
        Ready,
        Running,
        ShuttingDown,
        InitializationFailed,
        Rebooting,
        Termintated,
        Ended,

        /// <summary>
        /// An alias shares its target's value, so Stopped == Idle. A switch cannot have both as
        /// cases, and ToString may print either name.
        /// </summary>
        Stopped = Idle,
        Starting = Initializing,
        Initialized = Ready,
        Uninitializing = ShuttingDown
    }

    public enum PcmoverEdition
    {
        Unknown,
        Home,
        Professional,
        Enterprise
    }

    public enum MonitorChangeType
    {
        Created,
        Changed,
        Deleted,

        Added = Created
    }

    public enum ActivityType
    {
        Unknown,
        AppInventory,
        Discovery,
        Listen,
        SaveSnapshot,
        GetSnapshot,
        BuildChangeLists,
        SaveMovingVan,
        Transfer,
        Undo,
        ExpandSnapshot,
        ExpandSelected,
        GetProofTagFile,
        ConnectionResponder,
        Receiver,

        CollectAppInventory = AppInventory
    }

    public enum ActivityState
    {
        Idle,
        Active,
        CancelPending,
        Success,
        Failure,
        CreationFailed,

        Ready = Idle,
        Completed = Success,
        Invalid = CreationFailed
    }

    /// <summary>
    /// Why an activity could not be created; ActivityInfo.FailureReason carries it as a number.
    /// </summary>
    public enum CreationFailedReason
    {
        /// <summary>
        /// FailureReason carries these as int, so the order must stay fixed: None 0, Exception 1,
        /// up to InUse 4.
        /// </summary>
        None,
        Exception,
        NotInitialized,
        BadArgument,
        InUse
    }

    public enum TransferMethodType
    {
        Network,
        Ssl,
        TCP,
        WAN,
        Image,
        SmartSync,
        BulkCrossover,

        TcpIp = Network,
        TcpIpSsl = Ssl
    }

    /// <summary>
    /// Values are powers of two so methods combine; for example, Discover | SocketUsingPinPhysical
    /// is 5.
    /// </summary>
    [Flags]
    public enum ConnectionPolicyMethods
    {
        None = 0,
        Discover = 1,
        SocketUsingRendezvous = 2,
        SocketUsingPinPhysical = 4
    }

    [Flags]
    public enum SSLFlags
    {
        None = 0,
        UseSSL = 1
    }

    public enum SSLState
    {
        None,
        Init
    }

    /// <summary>
    /// Ordered: each amount of application inventory includes the ones before it.
    /// </summary>
    public enum AppInventoryAmount
    {
        /// <summary>
        /// Values rise in the declared order, from None 0 to Complete 3, so amounts can be compared
        /// with &lt; and &gt;.
        /// </summary>
        None,
        Unknown,
        Set,
        Complete
    }

    public enum DiscoveredMachineStatus
    {
        Discovered,
        Accepted,
        Denied,
        Rejected,
        TimedOut,
        Failed,
        Deleted,
        TransferMethodCreated
    }

    public enum ItemType
    {
        Data
    }

    public enum PcmTaskType
    {
        Fill,
        Unload
    }

    public enum MigrationItemsOption
    {
        All
    }

    public enum FillTaskResult
    {
        Success,
        NoProduct,
        SelfTransferNotEnabled,
        BadMachine
    }

    public enum CustomizationResult
    {
        Success
    }

    public enum SerialNumberInfoResult
    {
        Valid,
        Invalid,
        ProxyPopupCredentialsNeeded
    }

    public enum UiCallbackCode
    {
        None
    }

    public enum UiExceptionType
    {
        None
    }

    public enum ServiceType
    {
        Download
    }

    public enum AppProfileType
    {
        Normal,
        AnonymousSystem
    }
}
