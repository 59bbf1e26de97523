/*
 * Builds a service host around a singleton instance by setting its contract namespace and adding
 * query, monitor and control endpoints that share one binding-factory object.
 */
using Elretra.Download.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Discovery.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Download.Service
{
    public class DownloadServiceHost : LlServiceHostWithDiscovery
    {

        public DownloadServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/downloadcontracts/v2.0051"; //this name is critical for the service to be found        
            
            // The one factory instance is passed to all three endpoints below, so they draw their
            // bindings from the same source.
            ServiceBindingFactories_Framework bindingFactories = new ServiceBindingFactories_Framework();
            
            Endpoints.Add(new DownloadQueryEndpoint(bindingFactories));
            Endpoints.Add(new DownloadMonitorEndpoint(bindingFactories));
            Endpoints.Add(new DownloadControlEndpoint(bindingFactories));
        }
    }
}
