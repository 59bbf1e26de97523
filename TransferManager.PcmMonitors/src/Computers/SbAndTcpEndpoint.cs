/*
 * Endpoint that registers the ServiceBus and net.tcp schemes in an order chosen by
 * ServiceBusFirst, then UriSchemeWmi and UriSchemeEma.
 */
using System;
using System.ServiceModel;
using Elretra.Tools.Helpers.Wcf;

namespace TransferManager.PcmMonitors.Computers
{
	public class SbAndTcpEndpoint : MultiSchemeEndpoint
	{
		public SbAndTcpEndpoint()
		{
			if (ServiceBusFirst) {
				AddScheme(LlEndpoint.UriSchemeServiceBus);
				AddScheme(System.Uri.UriSchemeNetTcp);
			} else {
				AddScheme(System.Uri.UriSchemeNetTcp);
				AddScheme(LlEndpoint.UriSchemeServiceBus);
			}

			AddScheme(LlEndpoint.UriSchemeWmi);
			AddScheme(LlEndpoint.UriSchemeEma);
		}

		/// <summary>
		/// This is read in the constructor, so a change affects only endpoints created afterwards.
		/// The default puts ServiceBus first.
		/// </summary>
		public static bool ServiceBusFirst { get; set; } = true;
	}
}
