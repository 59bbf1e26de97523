/*
 * Exposes PCmover monitoring over an already open unified connection: the monitor interface is
 * handed in at construction, and being connected means the monitor reports the unified PCmover
 * contract. Closing only switches callbacks off and clears the flag, leaving the shared unified
 * connection open for its owner.
 */
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{

    internal class PcmoverUnifiedMonitorManager : PcmoverMonitorManager
    {
        private IPcmoverMonitor _monitorInterface;

        protected override string MonitorName => "PCmover Unified Monitor";

        protected override System.ServiceModel.EndpointAddress MonitorEndpoint => _mon.Model.Endpoints.UnifiedEndpoint;

        public override IPcmoverMonitor MonitorInterface => _monitorInterface;
        
        private bool _hasConnection;
        protected override bool HasConnection => _hasConnection;

        public PcmoverUnifiedMonitorManager(PcmMonitor mon, IPcmoverMonitor monitorInterface) : base(mon)
        {
            _monitorInterface = monitorInterface;
        }

        protected override void CloseConnection()
        {
            CodeHelper.trycatch(() =>
            {
                MonitorInterface?.ConfigureMonitorCallbacks(CallbackState.Neither);
            });
            _hasConnection = false;
        }

        /// <summary>
        /// No remote call is made here, so the returned task is already complete.
        /// </summary>
        protected override Task<bool> Connect()
        {
            _hasConnection = _mon.HasPcmoverUnifiedContract;
            SetMonitorState();
            return System.Threading.Tasks.Task.FromResult(HasConnection);
        }
    }
}
