/*
 * Applies the same relay layering as the plain relay host, but over the discovery-enabled host. A
 * null relay makes RelayBindingsSupport load one from the registry. The base ReadSettings and
 * ConfigureEndpoint run before the relay steps.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.Tools.Helpers;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class LlRelayServiceHostWithDiscovery : LlServiceHostWithDiscovery
	{
		public RelayBindingsSupport Support { get; }

		public LlRelayServiceHostWithDiscovery(object singletonInstance, LlTraceSource ts,
			AzureWCFRelay azureWcfRelay = null) : base(singletonInstance, ts)
		{
			Support = new RelayBindingsSupport(this, azureWcfRelay);
		}

		protected override void ReadSettings()
		{
			base.ReadSettings();
			Support.ReadSettings();
		}

		public override void ConfigureEndpoint(ServiceEndpoint endpoint)
		{
			base.ConfigureEndpoint(endpoint);
			Support.ConfigureEndpoint(endpoint);
		}
	}
}
