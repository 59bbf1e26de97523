/*
 * Base for loader monitor managers. Refreshing reads loader info, copies its start time and load
 * state into the monitor state, and then recalculates whether a reboot is required. Full info is
 * fetched on the first refresh and whenever IsService or the start time differ from the stored
 * info. Otherwise a Refresh request only updates RebootPending.
 */
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;

namespace TransferManager.PcmMonitors.Computers
{
	internal abstract class LoaderMonitorManager : ServiceMonitorManager
	{
		protected abstract IPcmoverLoaderBase LoaderInterface { get; }

		public LoaderMonitorManager(PcmMonitor mon) : base(mon)
		{
		}

		protected override void InitializeProperties()
		{
			RefreshStatus();
		}

		protected override void RefreshStatus()
		{
			var loaderInterface = LoaderInterface;
			if (loaderInterface != null) {
				var currentInfo = _mon.ThisMachineInfo;
				LoaderInfo loaderInfo;
				if (currentInfo == null) {
					loaderInfo = loaderInterface.GetLoaderInfo(LoaderInfoFlags.GetFullInfo);
					_mon.ThisMachineInfo = loaderInfo;
				} else {
					loaderInfo = loaderInterface.GetLoaderInfo(LoaderInfoFlags.Refresh);
					// A different service mode or start time marks the stored info as stale, so it
					// is logged and replaced with full info.
					if (loaderInfo.IsService != currentInfo.IsService || loaderInfo.StartTime != currentInfo.StartTime) {
						// The message lists the old value before the arrow and the new one after
						// it.
						TraceInformation($"Loader machine info changed. IsService {currentInfo.IsService} -> {loaderInfo.IsService}, StartTime {currentInfo.StartTime} -> {loaderInfo.StartTime}");
						loaderInfo = loaderInterface.GetLoaderInfo(LoaderInfoFlags.GetFullInfo);
						_mon.ThisMachineInfo = loaderInfo;
					} else {
						// The stored object is updated in place, and only RebootPending is taken
						// from the refresh result.
						currentInfo.RebootPending = loaderInfo.RebootPending;
					}
				}

				_mon.MonitorState.LoaderStartTime = loaderInfo.StartTime;
				_mon.MonitorState.LoadState = loaderInfo.State;
				_mon.CalculateRebootRequired();
			}
		}

		protected override void SetMonitorState()
		{
			// Records the connection state from HasConnection, which subclasses set before calling
			// this.
			_mon.MonitorState.LoaderConnectionState = HasConnection ? PcmMonitorState.ConnectionState.Connected : PcmMonitorState.ConnectionState.NotConnected;
		}
	}
}
