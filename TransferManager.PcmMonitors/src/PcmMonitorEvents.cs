using System.Collections.Generic;
using Prism.Events;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.Transfers;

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

    /// <summary>
    /// The computers the user selected, and the policy they are set to transfer by.
    /// </summary>
    public class SelectedComputersInfo
    {
        public IList<PcmMonitor> Monitors { get; set; }

        public string DefaultPolicyPath { get; set; }
    }

    public class SelectedComputersChanged : PubSubEvent<SelectedComputersInfo>
    {
    }

    /// <summary>
    /// Start a transfer of these computers.
    /// </summary>
    public class LaunchTransferRequest : PubSubEvent<LaunchTransferRequestInfo>
    {
    }

    public class DriveTransferStarted : PubSubEvent<TransferModel>
    {
    }
}
