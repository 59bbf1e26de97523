/*
 * Supplies NetTcpRelayBinding instances for the service-bus URI scheme. Each binding gets the
 * factory's MaxReceivedMessageSize, and the parameters string is ignored. URI properties come from
 * RelayUriProperties over this factory's AzureWCFRelay.
 */
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class NetTcpRelayBindingFactory : BindingFactory
	{
		private AzureWCFRelay _azureWcfRelay;
		private AzureWCFRelay AzureWcfRelay
		{
			get
			{
				// A null relay passed to the constructor is replaced on first use by one loaded
				// from the registry with the default application name.
				if (_azureWcfRelay == null)
				{
					_azureWcfRelay = new AzureWCFRelay();
				}

				return _azureWcfRelay;
			}
		}

		public NetTcpRelayBindingFactory(AzureWCFRelay azureWcfRelay):base()
		{
			Scheme = LlEndpoint.UriSchemeServiceBus;
			Type = typeof(NetTcpRelayBinding);
			_azureWcfRelay = azureWcfRelay;
		}

		protected override Binding Create(string parameters)
		{
			NetTcpRelayBinding netTcpRelayBinding = new NetTcpRelayBinding();
			netTcpRelayBinding.MaxReceivedMessageSize = MaxReceivedMessageSize;
			return netTcpRelayBinding;
		}

		public override LlUriProperties GetUriProperties()
		{
			return new RelayUriProperties(AzureWcfRelay);
		}
	}
}
