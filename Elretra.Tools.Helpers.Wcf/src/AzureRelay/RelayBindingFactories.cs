/*
 * Extends the framework binding factories with a relay factory that shares the given relay.
 */
namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class RelayBindingFactories: ServiceBindingFactories_Framework
	{
		public RelayBindingFactories(AzureWCFRelay azureWcfRelay = null):base()
		{
			Add(new NetTcpRelayBindingFactory(azureWcfRelay));
		}
	}
}
