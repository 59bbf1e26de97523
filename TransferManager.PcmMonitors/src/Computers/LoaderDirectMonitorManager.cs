/*
 * Loader monitor manager that opens its own loader connection. It prefers the UI endpoint and
 * falls back to the service endpoint. Replacing the connection through MonitorConnection disposes
 * the previous one unless it is the same object. The connection is reported as not kept open.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
	internal class LoaderDirectMonitorManager : LoaderMonitorManager
	{
		private IPcmoverLoaderConnection _monitorConnection;

		private IPcmoverLoaderConnection MonitorConnection
		{
			get => _monitorConnection;
			set
			{
				// Reassigning the same connection must not dispose it while it is still in use.
				if (_monitorConnection != null && _monitorConnection != value) {
					_monitorConnection?.Dispose();
				}

				_monitorConnection = value;
			}
		}

		protected override string MonitorName => "Loader Direct Monitor";

		protected override EndpointAddress MonitorEndpoint
		{
			get
			{
				var endpoints = _mon.Model.Endpoints;
				return endpoints.LoaderUiEndpoint ?? endpoints.LoaderServiceEndpoint;
			}
		}

		protected override bool KeepConnectionOpen => false;

		protected override IPcmoverLoaderBase LoaderInterface => _monitorConnection?.LoaderInterface;
		protected override bool HasConnection => _monitorConnection != null;

		private static LlEndpoint _endpointChecker = new LlEndpoint(new ServiceBindingFactories_Framework());

		public LoaderDirectMonitorManager(PcmMonitor mon) : base(mon)
		{
		}

		/// <summary>
		/// This writes the field directly, so the connection is closed but does not pass through
		/// the disposing setter.
		/// </summary>
		protected override void CloseConnection()
		{
			CodeHelper.trycatch(() => {
				_monitorConnection?.Close();
			});
			_monitorConnection = null;
		}

		protected override async Task<bool> Connect()
		{
			var endpoints = _mon.Model.Endpoints;
			// Both endpoints are passed, and a null result leaves HasConnection false.
			MonitorConnection = await _mon.PcmoverWcf?.ConnectToLoaderAsync(endpoints.LoaderUiEndpoint, endpoints.LoaderServiceEndpoint);
			SetMonitorState();
			return HasConnection;
		}
	}
}
