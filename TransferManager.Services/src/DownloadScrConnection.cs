/*
 * Opens a script-based download client for the endpoint's URI, wiring monitor and control
 * callbacks into it, and exposes that one client as query, monitor and control interfaces.
 * HostName records the target host. On any exception the proxy is dropped and the exception is
 * kept in LastException.
 */
using System;
using Elretra.Download.Contracts;
using Elretra.Pcmover.ScriptApi.Download;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class DownloadScrConnection : ConnectionBase<DownloadControlScriptClient>, IDownloadMonitorConnection,
        IDownloadQueryConnection
    {
        public IDownloadQuery QueryInterface => _proxy;
        public IDownloadMonitor MonitorInterface => _proxy;
        public IDownloadControl ControlInterface => _proxy;

        public string HostName { get; }

        public DownloadScrConnection(System.ServiceModel.EndpointAddress endpointAddress, IDownloadMonitorCallback monitorCallback,
            IDownloadControlCallback controlCallback, LlTraceSource ts) : base(ts)
        {
            // Starts empty so HostName is never null, even when no URI is given.
            HostName = "";
            var uri = endpointAddress?.Uri;
            if (uri == null)
                return;
            try
            {
                Ts.TraceInformation($"Creating Download script connection to {uri}");
                // Assigned before the client is created, so the host name survives a failed open.
                HostName = uri.Host;
                _proxy = new DownloadControlScriptClient(uri, monitorCallback, controlCallback, Ts);
                _proxy.Open();
                Ts.TraceInformation("Created Download connection");
            }
            catch (Exception e)
            {
                Ts.TraceException(e, ".ctor");
                _proxy = null;
                LastException = e;
            }
        }
    }
}
