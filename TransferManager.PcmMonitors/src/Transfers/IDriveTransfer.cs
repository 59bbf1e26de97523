using System;
using System.ComponentModel;

namespace TransferManager.PcmMonitors.Transfers
{
    // In general exceptions are thrown if something happens that should prevent the entire launch process from continuing.
    // The driven transfer window will still be shown with the text for the exception if any.
    // Exceptions shouldn't be thrown after the PCmover is launched because the window is shown after the
    // transfer is complete.
    public interface IDriveTransfer : INotifyPropertyChanged, IDisposable
    {
        // Once a driven transfer is started, it is marked as IsActive so it can't be reused.
        // It should be closed if the user cancels so that the PCmover instances are cleaned up
        bool IsActive { get; set; }

        /// <summary>
        /// Moves from Inactive through Initializing to Initialized, or to InitializationFailure.
        /// </summary>
        DriveTransferState State { get; }

        string StatusMessage { get; }

        // Id of the overall transfer.  Not available until all PCmovers are initialized.
        string TransferId { get; }

        /// <summary>
        /// Where reports for the transfer are written.
        /// </summary>
        string ReportFolder { get; }
        /// <summary>
        /// Stays InProgress until the transfer reaches an outcome.
        /// </summary>
        TransferResultEnum TransferResult { get; }
        /// <summary>
        /// Starts at most once per object, since an active transfer cannot be reused.
        /// </summary>
        void Start(LaunchTransferRequestInfo launchInfo);
        /// <summary>
        /// Call on cancel too, so the PCmover instances are cleaned up.
        /// </summary>
        void Close();
    }
}
