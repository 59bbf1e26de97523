/*
 * Owns the single unified connection to a computer and, from the contracts the service reports,
 * keeps one child manager each for the loader, PCmover control and download contracts. Contract
 * changes arrive from polling in RefreshStatus or from the service callback, and all of them pass
 * through the AvailableContracts setter, which creates or disposes child managers and tells the
 * monitor to update its connection. Update runs this manager's own cycle first, so the children
 * exist before they are updated.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.PcmoverUnified.Contracts;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    internal class UnifiedMonitorManager : ServiceMonitorManager, ITopUnifiedCallback
    {
        private AvailablePcmoverContracts _availableContracts = AvailablePcmoverContracts.None;
        private IPcmoverUnifiedConnection _monitorConnection;
        private PcmoverUnifiedCallback _unifiedCallback;

        private LoaderUnifiedMonitorManager _loader;
        private PcmoverUnifiedMonitorManager _pcmover;
        private DownloadUnifiedMonitorManager _download;

        /// <summary>
        /// A change is acted on only when the value differs. Losing the loader contract clears the
        /// monitor's ThisMachineInfo; every change rebuilds the child managers against the current
        /// unified interface and then calls UpdateConnection on the monitor.
        /// </summary>
        public AvailablePcmoverContracts AvailableContracts
        {
            get { return _availableContracts; }
            set
            {
                if (_availableContracts != value)
                {
                    _availableContracts = value;
                    _mon.TraceInformation(_availableContracts.ToString(), "AvailableContracts " + MonitorName);
                    if (!_availableContracts.HasLoader())
                    {
                        _mon.ThisMachineInfo = null;
                    }
                    UpdateContracts(_monitorConnection?.UnifiedInterface);
                    _mon.UpdateConnection();
                }
            }
        }

        protected override string MonitorName => "Unified Monitor";

        protected override EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        protected override bool KeepConnectionOpen => true;

        public PcmoverUnifiedMonitorManager Pcmover => _pcmover;

        protected override bool HasConnection => _monitorConnection != null;

        public UnifiedMonitorManager(PcmMonitor mon) : base(mon)
        {

        }

        /// <summary>
        /// The connection is cleared and contracts then set to None, which disposes every child
        /// manager along with the connection.
        /// </summary>
        protected override void CloseConnection()
        {
            if (_monitorConnection != null)
            {
                TraceInformation("Closing connection");
                CodeHelper.trycatch(() =>
                {
                    _monitorConnection?.UnifiedInterface?.ConfigureMonitorCallbacksUnified(CallbackState.Neither);
                    _monitorConnection?.Close();
                });
                _monitorConnection = null;
                AvailableContracts = AvailablePcmoverContracts.None;
            }
        }

        protected override async Task<bool> Connect()
        {
            var monitorCallback = new PcmoverMonitorCallback(PcmServiceEventAggregator, Ts);
            // Only the monitor callbacks are supplied; this object receives contract change
            // notifications itself.
            _unifiedCallback = new PcmoverUnifiedCallback(
                this,
                null,    // No control callback in the monitor
                monitorCallback,
                null, // No download control callback in the monitor
                new DownloadMonitorCallback(PcmServiceEventAggregator, Ts));
            _monitorConnection = await _mon.PcmoverWcf?.ConnectToUnifiedAsync(
                MonitorEndpoint,
                _unifiedCallback);
            // The connection state is updated whether or not the connection succeeded.
            SetMonitorState();
            return HasConnection;
        }

        private async Task UpdateMonitor(ServiceMonitorManager monitor)
        {
            if (monitor != null)
            {
                monitor.EndpointChanged = true;
                await monitor.Update();
            }
        }

        /// <summary>
        /// On an endpoint change this manager reconnects first, which can create or dispose
        /// children through the contract setter; then each child is forced to re-check its
        /// endpoint. Otherwise each child runs its own Update, which returns at once unless its own
        /// EndpointChanged is set; a newly created child starts with that flag set.
        /// </summary>
        public override async Task Update()
        {
            if (EndpointChanged)
            {
                await base.Update();
                await UpdateMonitor(_loader);
                await UpdateMonitor(_pcmover);
                await UpdateMonitor(_download);
            }
            else
            {
                if (_loader != null)
                    await _loader.Update();
                if (_pcmover != null)
                    await _pcmover.Update();
                if (_download != null)
                    await _download.Update();
            }
        }

        /// <summary>
        /// Setting the contracts here is what creates the child managers for the newly opened
        /// connection.
        /// </summary>
        protected override void InitializeProperties()
        {
            var unifiedInterface = _monitorConnection?.UnifiedInterface;
            if (unifiedInterface != null)
            {
                unifiedInterface.ConfigureMonitorCallbacksUnified(CallbackState.All);
                AvailableContracts = unifiedInterface.GetAvailableContracts();
            }
        }

        /// <summary>
        /// A contract change since the last check takes effect here through the same setter.
        /// </summary>
        protected override void RefreshStatus()
        {
            var unifiedInterface = _monitorConnection?.UnifiedInterface;
            if (unifiedInterface != null)
            {
                AvailableContracts = unifiedInterface.GetAvailableContracts();
            }
        }

        private void UpdateContracts(IPcmoverUnified unified)
        {
            UpdateContracts<LoaderUnifiedMonitorManager>(
                AvailablePcmoverContracts.Loader,
                ref _loader,
                () => new LoaderUnifiedMonitorManager(_mon, unified));

            UpdateContracts<PcmoverUnifiedMonitorManager>(
                AvailablePcmoverContracts.Control,
                ref _pcmover,
                () => new PcmoverUnifiedMonitorManager(_mon, unified));

            UpdateContracts<DownloadUnifiedMonitorManager>(
                AvailablePcmoverContracts.Download,
                ref _download,
                () => new DownloadUnifiedMonitorManager(_mon, unified));
        }

        /// <summary>
        /// If any bit of flags is available, the factory is called only when the manager is
        /// missing, so an existing child keeps its connection state across other contract changes;
        /// otherwise the child is disposed and the field set to null through ref. Example: going
        /// from Loader|Control to Control disposes the loader, keeps the same PCmover manager and
        /// leaves download null.
        /// </summary>
        private void UpdateContracts<monitorManager>(
            AvailablePcmoverContracts flags,
            ref monitorManager manager,
            Func<monitorManager> func)
            where monitorManager : ServiceMonitorManager
        {
            if ((AvailableContracts & flags) != AvailablePcmoverContracts.None)
            {
                if (manager == null)
                {
                    manager = func.Invoke();
                }
            }
            else
            {
                (manager as ServiceMonitorManager)?.Dispose();
                manager = null;
            }
        }

        protected override void SetMonitorState()
        {
            _mon.MonitorState.UnifiedConnectionState = HasConnection ? PcmMonitorState.ConnectionState.Connected : PcmMonitorState.ConnectionState.Disconnected;
        }

        #region ITopUnifiedCallback implementation

        /// <summary>
        /// Routing this notification through the property gives it the same change handling as
        /// polling.
        /// </summary>
        public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts)
        {
            _mon.TraceInformation(availableContracts.ToString(), "AvailableContractsChanged " + MonitorName);
            AvailableContracts = availableContracts;
        }
        #endregion
    }
}
