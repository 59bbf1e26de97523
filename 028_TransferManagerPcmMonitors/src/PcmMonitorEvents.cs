using Prism.Events;
using TransferManager.PcmMonitors.Computers;

namespace TransferManager.PcmMonitors.PcmMonitorEvents
{
    public class PcmMonitorAdded : PubSubEvent<PcmMonitor>
    {
    }

    public class PcmMonitorEndpointChanged : PubSubEvent<PcmMonitor>
    {
    }

    public class PcmMonitorEndpointAdded : PubSubEvent<PcmMonitor>
    {
    }

    /// <summary>
    /// The computer's last endpoint went while a transfer drives it, so it stays in the list.
    /// </summary>
    public class PcmMonitorNoEndpointsDuringTransfer : PubSubEvent<PcmMonitor>
    {
    }

    public class PcmMonitorRemoved : PubSubEvent<PcmMonitor>
    {
    }

    /// <summary>
    /// A transfer began or stopped driving the computer.
    /// </summary>
    public class PcmMonitorTransferChanged : PubSubEvent<PcmMonitor>
    {
    }

    public class PcmMonitorSelected : PubSubEvent<PcmMonitor>
    {
    }

    /// <summary>
    /// The computer's loader entered or left its blackout period.
    /// </summary>
    public class LoadStateChanged : PubSubEvent<PcmMonitor>
    {
    }
}
