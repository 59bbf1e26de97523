/*
 * Download monitor manager for the unified endpoint, where the monitor interface is handed in at
 * construction rather than opened here. Connect only checks the unified contract flags, so it
 * makes no remote call and completes synchronously.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
	internal class DownloadUnifiedMonitorManager : DownloadMonitorManager
	{
		protected override string MonitorName => "Download Unified Monitor";
		protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

		private IDownloadMonitor _monitorInterface;
		protected override IDownloadMonitor MonitorInterface => _monitorInterface;

		private bool _hasConnection;
		protected override bool HasConnection => _hasConnection;

		public DownloadUnifiedMonitorManager(PcmMonitor mon, IDownloadMonitor monitorInterface) : base(mon)
		{
			_monitorInterface = monitorInterface;
		}

		protected override void CloseConnection()
		{
			CodeHelper.trycatch(() => {
				MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.None);
			});
			// The interface is kept, and only the connected flag is cleared, so a later Connect
			// can reuse it.
			_hasConnection = false;
		}

		protected override Task<bool> Connect()
		{
			// Connected means the unified contracts include the DownloadMonitor flag.
			_hasConnection = _mon.UnifiedContracts.HasFlag(AvailablePcmoverContracts.DownloadMonitor);
			SetMonitorState();
			return Task.FromResult(HasConnection);
		}
	}
}
