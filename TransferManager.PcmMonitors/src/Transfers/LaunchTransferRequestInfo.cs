using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.Transfers
{
    /// <summary>
    /// What a transfer is launched with: its computers, its policy and its authorization.
    /// </summary>
    public class LaunchTransferRequestInfo
    {
        public TransferMonitors Machines { get; set; }

        public PolicyInfo PolicyInfo { get; set; }

        public AuthorizationRequestData AuthInfo { get; set; }
    }

    /// <summary>
    /// The computers of a transfer: the old and the new one, or only one of them.
    /// </summary>
    public class TransferMonitors
    {
        public TransferMonitors(PcmMonitor oldMachine, PcmMonitor newMachine)
        {
            OldMachine = oldMachine;
            NewMachine = newMachine;
        }

        public PcmMonitor OldMachine { get; }

        public PcmMonitor NewMachine { get; }

        public bool HasTwo => OldMachine != null && NewMachine != null;

        public bool HasOnlyOne => (OldMachine == null) != (NewMachine == null);

        public PcmMonitor OnlyMachine => HasOnlyOne ? OldMachine ?? NewMachine : null;

        /// <summary>
        /// The transfer's name: its computers, old to new.
        /// </summary>
        public string Title => HasTwo ? $"{OldMachine.DisplayName} -> {NewMachine.DisplayName}" : OnlyMachine?.DisplayName;
    }

    /// <summary>
    /// A transfer in the console's list: its computers and what drives it.
    /// </summary>
    public class TransferModel
    {
        public TransferModel(TransferMonitors machines, IDriveTransfer transfer)
        {
            Machines = machines;
            Transfer = transfer;
        }

        public TransferMonitors Machines { get; }

        public IDriveTransfer Transfer { get; }

        public string Title => Machines.Title;
    }
}
