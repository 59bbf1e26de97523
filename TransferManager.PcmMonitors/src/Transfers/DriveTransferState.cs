using Elretra.Tools.Helpers;

namespace TransferManager.PcmMonitors.Transfers
{
    /// <summary>
    /// Lifecycle of a driven transfer, from start to PCmover exit.
    /// </summary>
    public enum DriveTransferState
    {
        Inactive,        // Not active
        Initializing,    // From the time DriveTransfer.Start is called until the request to start PCmover completes & the event handlers are registered
        Initialized,   // After the event handlers are hooked up
        InitializationFailure,  // Can't connect to PCmover or it failed to initialize
        /// <summary>
        /// Exited is reached after Initialized once PCmover ends; failures before that end in
        /// InitializationFailure instead.
        /// </summary>
        Exited,  // PCmover has exited.  We keep the drive transfer object around until the operator closes the window.

        // Other names of the values above.
        Preparing = Initializing,
        Transferring = Initialized,
        Failed = InitializationFailure,
        Completed = Exited
    }
}
