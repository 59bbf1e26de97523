/*
 * Opens a duplex WCF client that delivers download-monitor callbacks to the supplied callback
 * object, and exposes it through both the monitor and query interfaces. The endpoint helper builds
 * the binding and address from the given URI, and a client is created and opened only when it
 * yields a binding and a valid contract. Every failure leaves the connection closed.
 */
using System;
using System.ServiceModel;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class DownloadMonitorWcfConnection : ConnectionBase<DownloadMonitorClient<IDownloadMonitor>>,
        IDownloadMonitorConnection, IDownloadQueryConnection
    {
        public IDownloadMonitor MonitorInterface => _proxy;
        public IDownloadQuery QueryInterface => _proxy;

        public DownloadMonitorWcfConnection(EndpointAddress endpointAddress,
            IDownloadMonitorCallback callback, LlTraceSource ts) : base(ts)
        {
            // Without a callback no client is built, so IsOpen stays false and LastException stays
            // null.
            if (callback == null)
                return;
            try
            {
                var downloadMonitorEp = new DownloadMonitorEndpoint(new ServiceBindingFactories_Framework())
                    { Uri = endpointAddress.Uri };
                if (downloadMonitorEp.Binding != null && downloadMonitorEp.IsValidContract)
                {
                    _proxy = new DownloadMonitorClient<IDownloadMonitor>(new InstanceContext(callback),
                        downloadMonitorEp.Binding, downloadMonitorEp.EndpointAddress);
                    _proxy.Open();
                }
            }
            catch (Exception e)
            {
                Ts?.TraceException(e, $"DownloadMonitorConnection constructor for {endpointAddress}");
                _proxy = null;
                LastException = e;
            }
        }
    }
}
