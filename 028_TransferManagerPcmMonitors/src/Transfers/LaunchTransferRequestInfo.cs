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
    }
}
