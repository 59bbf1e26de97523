using System.ServiceModel;
using System.Threading.Tasks;
using ClientEngineModule.Infrastructure;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using PCmover.Infrastructure;
using Prism.Events;
using Unity;

namespace ClientEngineModule.Wcf
{
    /// <summary>
    /// The live engine over the engine's WCF control endpoint, or over the relay that the wizard's
    /// parameters hand on.
    /// </summary>
    public class PcmoverEngineWcf : PcmoverEngineClient<IPcmoverControlClient>
    {
        public PcmoverEngineWcf(IUnityContainer container, IEventAggregator eventAggregator, IEngineParameters engineParameters,
            IClientEngineCallback callback, LlTraceSource ts) : base(container, eventAggregator, engineParameters, callback, ts)
        {
        }

        /// <summary>
        /// This runs on a worker thread because opening the channel blocks.
        /// </summary>
        protected override Task<bool> MakeConnectionAsync() => Task.Run(() =>
        {
            var address = EngineParameters.PcmoverServiceAddress;
            // HostName is set before the connection is made, so error messages can name the host
            // even when connecting fails.
            HostName = address.Uri.Host;
            // A relay handed in by the parameters takes precedence over a direct WCF channel.
            if (EngineParameters.ConnectToService != null)
            {
                PcmoverControlProxy = (IPcmoverControlClient)EngineParameters.ConnectToService.ConnectToPcmoverControl(address, PcmoverControlCallback);
            }
            else
            {
                var endpoint = new PcmoverControlEndpoint(new ServiceBindingFactories_Framework()) { Uri = address.Uri };
                var client = new PcmoverControlClient(new InstanceContext(PcmoverControlCallback), endpoint.Binding, endpoint.EndpointAddress);
                // Open throws on failure, so the proxy is set only once it is open.
                client.Open();
                PcmoverControlProxy = client;
            }
            // This reports whether a proxy is in place now.
            return HasControlInterface;
        });
    }

    /// <summary>
    /// Gives the console the WCF engine module.
    /// </summary>
    public class ClientEngineWcfModule : ClientEngineModule<IClientEngineWcfModule, PcmoverEngineWcf>, IClientEngineWcfModule
    {
        public ClientEngineWcfModule(IUnityContainer container) : base(container)
        {
        }
    }
}
