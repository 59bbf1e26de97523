// Stand-in for the Azure Service Bus relay SDK (Microsoft.ServiceBus): only the members that the
// project calls. There is no relay on this machine: a relay binding cannot open, and a namespace
// lists no relays.
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Microsoft.ServiceBus.Messaging;

namespace Microsoft.ServiceBus
{
    public class NetTcpRelayBinding : Binding
    {
        public long MaxReceivedMessageSize { get; set; }

        public override string Scheme => "sb";

        public override BindingElementCollection CreateBindingElements()
        {
            // Always throws, so a relay endpoint never opens; the SDK's binding builds the relay
            // transport elements here.
            throw new NotSupportedException("The Azure Service Bus relay is not available on this machine.");
        }
    }

    public static class ServiceBusEnvironment
    {
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath)
        {
            if (string.IsNullOrEmpty(serviceNamespace))
            {
                throw new ArgumentNullException(nameof(serviceNamespace));
            }

            return new UriBuilder(scheme, serviceNamespace + ".servicebus.windows.net", -1, servicePath).Uri;
        }

        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath, bool suppressRelayCertificateCheck)
        {
            return CreateServiceUri(scheme, serviceNamespace, servicePath);
        }
    }

    public enum DiscoveryType
    {
        Private
    }

    public abstract class RelayEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    public class ServiceRegistrySettings : RelayEndpointBehavior
    {
        public ServiceRegistrySettings(DiscoveryType discoveryType)
        {
        }
    }

    public class TransportClientEndpointBehavior : RelayEndpointBehavior
    {
        public TokenProvider TokenProvider { get; set; }
    }

    public class TokenProvider
    {
        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey)
        {
            return new TokenProvider();
        }
    }

    public class NamespaceManager
    {
        public NamespaceManager(Uri address, TokenProvider tokenProvider)
        {
        }

        public IEnumerable<RelayDescription> GetRelays()
        {
            // Always empty here; the SDK lists the relays in the namespace.
            return new RelayDescription[0];
        }
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    public class RelayDescription
    {
        public string Path { get; set; }
    }
}
