/*
 * Sets up a service host by passing a single service instance and trace source to its base class,
 * then setting a versioned contract namespace and adding three endpoints.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers.Wcf;
namespace Elretra.Download.Service
{
    public class DownloadServiceHost : LlServiceHostWithDiscovery
    {
        public DownloadServiceHost(object singletonInstance, Elretra.Tools.Helpers.LlTraceSource ts)
            : base(singletonInstance,
                ts)
        {
            ContractNamespace = "http://elretra.com/services/downloadcontracts/v2.0056";
            // One factories object is created here and passed to each of the three endpoints added
            // below, so they share it.
            var bindingFactories = new ServiceBindingFactories_Framework();
            Endpoints.Add(new DownloadQueryEndpoint(bindingFactories));
            Endpoints.Add(new DownloadMonitorEndpoint(bindingFactories));
            Endpoints.Add(new DownloadControlEndpoint(bindingFactories));
        }
    }
}
