/*
 * Opens a WCF query client for PCmover with no callback object, so the client only answers
 * requests. The endpoint helper maps the URI to a binding and address, and a client is created
 * only when both a binding and a valid contract come back.
 */
using System;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    internal class PcmoverQueryWcfConnection : ConnectionBase<PcmoverQueryClient>, IPcmoverQueryConnection
    {
        public IPcmoverQuery QueryInterface => _proxy;

        public PcmoverQueryWcfConnection(System.ServiceModel.EndpointAddress endpointAddress, LlTraceSource ts) : base(ts)
        {
            try
            {
                var tempEp = new PcmoverQueryEndpoint(new ServiceBindingFactories_Framework())
                    { Uri = endpointAddress.Uri };
                if (tempEp.Binding != null && tempEp.IsValidContract)
                {
                    _proxy = new PcmoverQueryClient(tempEp.Binding, tempEp.EndpointAddress);
                    _proxy.Open();
                }
            }
            catch (Exception e)
            {
                // Nothing is traced here, so LastException alone records the failure.
                _proxy = null;
                LastException = e;
            }
        }
    }
}
