/*
 * Adds Azure Relay support to a service host. ReadSettings may register NetTcpRelayBinding as a
 * binding type. ConfigureEndpoint attaches a private discovery setting and the relay's SAS
 * credential to service-bus endpoints only.
 */
using Elretra.Tools.Helpers;
using Microsoft.ServiceBus;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class RelayBindingsSupport
	{ 
        private readonly LlServiceHost _serviceHost;

		public AzureWCFRelay AzureWcfRelay { get; }

		internal RelayBindingsSupport(LlServiceHost serviceHost, AzureWCFRelay azureWcfRelay)
        {
            _serviceHost = serviceHost;
            AzureWcfRelay = azureWcfRelay ?? new AzureWCFRelay();
        }

        public string CreateTcpRelayBindingsSetting { get; set; } = "createTcpRelayBindings";
        public bool CreateTcpRelayBindings { get; set; } = true;

        internal void ReadSettings()
        {
            // Setting this to false before ReadSettings skips both the config lookup and the
            // registration. Otherwise the config value can still turn it off, and it defaults to
            // true.
            if (CreateTcpRelayBindings)
            {
                CreateTcpRelayBindings = ConfigHelper.GetBoolSetting(CreateTcpRelayBindingsSetting, true);
                if (CreateTcpRelayBindings)
                {
                    _serviceHost.BindingTypes.Add(typeof(NetTcpRelayBinding));
                }
            }
        }
        internal void ConfigureEndpoint(ServiceEndpoint endpoint)
        {
            // Endpoints with any other scheme get no relay behaviors.
            if (endpoint.Address.Uri.Scheme == LlEndpoint.UriSchemeServiceBus)
            {
                IEndpointBehavior discoveryBehavior = new ServiceRegistrySettings(DiscoveryType.Private);
                endpoint.Behaviors.Add(discoveryBehavior);

                endpoint.Behaviors.Add(AzureWcfRelay.SasCredential);
            }
        }
    }
}
