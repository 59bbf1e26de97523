/*
 * Service host that adds relay binding support to the base host. Each override runs the base step
 * first and then the matching RelayBindingsSupport step, so relay bindings and behaviors are added
 * after the base settings and endpoint setup.
 */
using Elretra.Tools.Helpers;
using System.ServiceModel.Description;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class LlRelayServiceHost : LlServiceHost
	{
		public RelayBindingsSupport Support { get; }

		public LlRelayServiceHost(object singletonInstance, LlTraceSource ts, AzureWCFRelay azureWcfRelay = null) : base(singletonInstance, ts)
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
