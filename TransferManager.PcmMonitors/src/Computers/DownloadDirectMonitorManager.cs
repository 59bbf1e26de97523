/*
 * Reaches the download monitor through a dedicated connection opened on the model's download
 * monitor endpoint. It passes a callback that forwards monitor events to the service event
 * aggregator. Closing turns callbacks off and closes the connection, catching errors from both,
 * and always clears the field so HasConnection reports false afterwards.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.PcmServiceEvents;

namespace TransferManager.PcmMonitors.Computers
{
	internal class DownloadDirectMonitorManager : DownloadMonitorManager
	{
		private IDownloadMonitorConnection _monitorConnection;

		protected override string MonitorName => "Download Direct Monitor";
		protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.DownloadMonitorEndpoint;
		protected override IDownloadMonitor MonitorInterface => _monitorConnection?.MonitorInterface;
		protected override bool HasConnection => _monitorConnection != null;

		public DownloadDirectMonitorManager(PcmMonitor mon) : base(mon)
		{
		}

		protected override void CloseConnection()
		{
			CodeHelper.trycatch(() => {
				MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.None);
				_monitorConnection?.Close();
			});
			_monitorConnection = null;
		}

		protected override async Task<bool> Connect()
		{
			// HasConnection becomes true only if this returns a non-null connection.
			_monitorConnection = await _mon.PcmoverWcf?.ConnectToDownloadMonitorAsync(MonitorEndpoint,
				new DownloadMonitorCallback(PcmServiceEventAggregator, Ts));
			SetMonitorState();
			return HasConnection;
		}
	}
}
