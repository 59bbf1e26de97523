/*
 * Opens a PCmover script client for the endpoint's URI, passing it monitor and control callbacks,
 * and exposes that client as query, monitor and control interfaces. HostName holds the URI's host
 * and is set before opening. Any exception empties the proxy and is kept in LastException.
 */
using System;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.ScriptApi.Pcmover;
using Elretra.Tools.Helpers;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverScrConnection : ConnectionBase<PcmoverControlScriptClient>, IPcmoverControlConnection,
        IPcmoverController
    {
        public IPcmoverQuery QueryInterface => _proxy;
        public IPcmoverMonitor MonitorInterface => _proxy;
        public IPcmoverControl ControlInterface => _proxy;

        public string HostName { get; }

        public PcmoverScrConnection(System.ServiceModel.EndpointAddress endpointAddress, IPcmoverMonitorCallback monitorCallback,
            IPcmoverControlCallback controlCallback, LlTraceSource ts) : base(ts)
        {
            HostName = "";
            var uri = endpointAddress?.Uri;
            // A null address or URI returns with no proxy, an empty HostName and no LastException.
            if (uri == null)
                return;
            try
            {
                Ts.TraceInformation($"Creating PCmover script connection to {uri}");
                HostName = uri.Host;
                // The cast gives the null client engine a type, which binds the call to the
                // constructor overload that takes an IPcmoverClientEngine.
                _proxy = new PcmoverControlScriptClient(uri, (IPcmoverClientEngine)null, monitorCallback, controlCallback, Ts);
                _proxy.Open();
                Ts.TraceInformation("Created PCmover connection");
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
