/*
 * Lists the outcomes of issuing commands; Success is the first value, zero.
 */
namespace TransferManager.PcmMonitors.Computers
{
    public enum IssueCommandsResult
    {
        Success,
        CannotConnect,
        CannotControl,
        UnexpectedException,
        CommandFailed
    }
}
