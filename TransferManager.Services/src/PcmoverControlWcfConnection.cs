/*
 * Opens a duplex WCF control client for PCmover that sends callbacks to the supplied object, and
 * exposes the client as query, monitor and control interfaces. The endpoint helper turns the URI
 * into a binding and address. A null binding or an invalid contract leaves the connection closed,
 * with only a trace message and no LastException. The client allows delegation, and HostName keeps
 * the URI's host.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using Elretra.Pcmover.ClientEngine;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverControlWcfConnection : ConnectionBase<PcmoverControlClient>, IPcmoverControlConnection,
        IPcmoverController
    {
        public IPcmoverQuery QueryInterface => _proxy;
        public IPcmoverMonitor MonitorInterface => _proxy;
        public IPcmoverControl ControlInterface => _proxy;

        public string HostName { get; }

        public PcmoverControlWcfConnection(EndpointAddress endpointAddress, IPcmoverControlCallback callback,
            LlTraceSource ts) : base(ts)
        {
            HostName = "";
            // A null callback returns before HostName is set, so it stays empty.
            if (callback == null)
                return;
            try
            {
                Ts.TraceInformation($"Creating PCmover control WCF connection to {endpointAddress.Uri}");
                HostName = endpointAddress.Uri.Host;
                var pcmEndpoint = new PcmoverControlEndpoint(new ServiceBindingFactories_Framework())
                    { Uri = endpointAddress.Uri };
                if (pcmEndpoint.Binding != null && pcmEndpoint.IsValidContract)
                {
                    _proxy = new PcmoverControlClient(new InstanceContext(callback), pcmEndpoint.Binding,
                        pcmEndpoint.EndpointAddress);
                    // Delegation lets the service act as the calling Windows user, including
                    // toward other machines.
                    _proxy.ClientCredentials.Windows.AllowedImpersonationLevel =
                        TokenImpersonationLevel.Delegation;
                    _proxy.Open();
                    Ts.TraceInformation("Created control connection");
                    // Returning here keeps the invalid-endpoint trace below for the case where no
                    // client was built.
                    return;
                }

                Ts.TraceInformation("Invalid endpoint");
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
