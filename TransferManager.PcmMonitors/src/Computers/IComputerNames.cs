/*
 * Declares three read-only string names for a computer.
 */
namespace TransferManager.PcmMonitors.Computers
{
    public interface IComputerNames
    {
        string HostName { get; }
        string MachineName { get; }
        string DisplayName { get; }
    }
}
