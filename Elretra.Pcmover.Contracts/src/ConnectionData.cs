using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// One way to reach the other computer of a transfer, as a connection activity found it.
    /// </summary>
    public class ConnectionInfo
    {
        public MachineData MachineInfo { get; set; }
    }

    /// <summary>
    /// A computer that a connection activity can connect to, with its ways to be reached.
    /// </summary>
    public class ConnectionCandidate
    {
        public List<ConnectionInfo> Connections { get; set; } = new List<ConnectionInfo>();
    }

    public class ConnectionActivityParameters
    {
        public string DiscoveryId { get; set; }
    }

    public enum ConnectionEvent
    {
        Connected,
        Disconnected
    }

    /// <summary>
    /// The part that a computer takes in a transfer.
    /// </summary>
    public enum TransferRole
    {
        Source,
        Destination
    }

    /// <summary>
    /// The part that a computer asks for itself when the roles are set.
    /// </summary>
    public enum CommandRole
    {
        Source,
        Destination
    }

    /// <summary>
    /// The edition that a licence is checked for.
    /// </summary>
    public class PcmoverEditionId
    {
        public PcmoverEdition Edition { get; set; }
        public string SubEditionId { get; set; }
    }

    public class LicenseInfo
    {
        public string SerialNumber { get; set; }
    }

    public class VersionInfo
    {
    }
}
