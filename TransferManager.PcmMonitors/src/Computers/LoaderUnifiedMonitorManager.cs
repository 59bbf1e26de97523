/*
 * Loader monitor manager for the unified endpoint, where the loader interface is supplied at
 * construction. Connect only reads the monitor's HasLoaderUnifiedContract flag. Closing just
 * clears the connected flag and leaves the interface for reuse.
 */
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace TransferManager.PcmMonitors.Computers
{
	internal class LoaderUnifiedMonitorManager : LoaderMonitorManager
	{
		private IPcmoverLoaderBase _loaderInterface;


		protected override string MonitorName => "Loader Unified Monitor";
		protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;
		protected override bool KeepConnectionOpen => true;
		protected override IPcmoverLoaderBase LoaderInterface => _loaderInterface;
		private bool _hasConnection;
		protected override bool HasConnection => _hasConnection;

		public LoaderUnifiedMonitorManager(PcmMonitor mon, IPcmoverLoaderBase loaderInterface) : base(mon)
		{
			_loaderInterface = loaderInterface;
		}

		protected override void CloseConnection()
		{
			_hasConnection = false;
		}

		protected override System.Threading.Tasks.Task<bool> Connect()
		{
			// No remote call is made, so the result is already complete when returned.
			_hasConnection = _mon.HasLoaderUnifiedContract;
			SetMonitorState();
			return System.Threading.Tasks.Task.FromResult(HasConnection);
		}
	}
}
