/*
 * Monitors PCmover through its dedicated monitor endpoint: Connect opens a WCF monitor connection
 * with a callback built on the shared event aggregator, and the connection state is simply whether
 * that connection object exists.
 */
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{

    internal class PcmoverDirectMonitorManager : PcmoverMonitorManager
    {
        private IPcmoverMonitorConnection _monitorConnection;

        protected override string MonitorName => "PCmover Direct Monitor";

        protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.PcmoverMonitorEndpoint;

        public override IPcmoverMonitor MonitorInterface => _monitorConnection?.MonitorInterface;

        protected override bool HasConnection => _monitorConnection != null;

        public PcmoverDirectMonitorManager(PcmMonitor mon) : base(mon)
        {
        }

        /// <summary>
        /// Callbacks are switched off before the connection is closed, and the field is cleared
        /// afterwards so HasConnection reports false even if closing failed.
        /// </summary>
        protected override void CloseConnection()
        {
            CodeHelper.trycatch(() =>
            {
                MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.Neither);
                _monitorConnection?.Close();
            });
            _monitorConnection = null;
        }

        protected override async Task<bool> Connect()
        {
            _monitorConnection = await _mon.PcmoverWcf?.ConnectToPcmoverMonitorAsync(
                   MonitorEndpoint,
                   new PcmoverMonitorCallback(PcmServiceEventAggregator, Ts));
            SetMonitorState();
            return HasConnection;
        }
    }
}
