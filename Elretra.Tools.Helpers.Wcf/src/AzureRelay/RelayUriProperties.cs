/*
 * Builds relay endpoint URIs under the relay's service namespace. It also adapts URI parsing by
 * shifting each parsed part one slot toward Host.
 */
using Microsoft.ServiceBus;
using System;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class RelayUriProperties : LlUriProperties
	{
		private AzureWCFRelay _azureWcfRelay;
		public override Uri Uri
		{
			get
			{
				var path = $"{Host}/{BaseName}/{Version}/{ContractName}";
				return ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus, _azureWcfRelay.ServiceNamespace, path);
			}
			set
			{
				base.Uri = value;
				// Whatever the base setter put in Host is overwritten, because the getter takes
				// the host from ServiceNamespace instead.
				Host = BaseName;
				BaseName = Parameters;
				Parameters = string.Empty;
			}
		}

		public RelayUriProperties(AzureWCFRelay azureWcfRelay) : base(LlEndpoint.UriSchemeServiceBus)
		{
			_azureWcfRelay = azureWcfRelay;
		}
	}
}
