/*
 * Shared base for the download monitor managers. Initialization switches callbacks on and
 * publishes the current status once a subclass exposes a monitor interface. The connection is kept
 * open, and SetMonitorState has nothing to record for downloads.
 */
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
	internal abstract class DownloadMonitorManager : ServiceMonitorManager
	{
		protected override bool KeepConnectionOpen => true;
		protected abstract IDownloadMonitor MonitorInterface { get; }

		public DownloadMonitorManager(PcmMonitor mon) : base(mon)
		{
		}

		protected override void InitializeProperties()
		{
			var monitor = MonitorInterface;
			if (monitor != null) {
				monitor.ConfigureMonitorCallbacks(CallbackState.Active);
				RefreshStatus();
			}
		}

		protected override void RefreshStatus()
		{
			// With no interface, a null status is still published, so subscribers must accept
			// null.
			var status = MonitorInterface?.GetDownloadStatus();
			PcmServiceEventAggregator.GetEvent<DownloadMonitorUpdateStatusInfo>().Publish(status);
		}

		protected override void SetMonitorState()
		{
		}
	}
}
