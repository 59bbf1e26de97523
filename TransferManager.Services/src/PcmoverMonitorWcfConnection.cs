/*
 * Opens a duplex WCF monitor client for PCmover that sends callbacks to the supplied object, and
 * exposes it as both query and monitor interfaces. A client is built only when the endpoint helper
 * yields a binding and a valid contract.
 */
using System;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverMonitorWcfConnection : ConnectionBase<PcmoverMonitorClient<IPcmoverMonitor>>,
        IPcmoverMonitorConnection
    {
        public IPcmoverQuery QueryInterface => _proxy;
        public IPcmoverMonitor MonitorInterface => _proxy;

        public PcmoverMonitorWcfConnection(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback,
            LlTraceSource ts) : base(ts)
        {
            // A null callback leaves the connection closed, with LastException null.
            if (callback == null)
                return;
            try
            {
                var pcmMonitorEp = new PcmoverMonitorEndpoint(new ServiceBindingFactories_Framework())
                    { Uri = endpointAddress.Uri };
                if (pcmMonitorEp.Binding != null && pcmMonitorEp.IsValidContract)
                {
                    _proxy = new PcmoverMonitorClient<IPcmoverMonitor>(new InstanceContext(callback),
                        pcmMonitorEp.Binding, pcmMonitorEp.EndpointAddress);
                    _proxy.Open();
                }
            }
            catch (Exception e)
            {
                // Exceptions are not traced here, so LastException is the only record of a failed
                // open.
                _proxy = null;
                LastException = e;
            }
        }
    }
}
