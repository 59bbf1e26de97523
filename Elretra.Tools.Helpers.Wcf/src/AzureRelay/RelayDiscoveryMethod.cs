/*
 * Reports relay endpoints to a discovery output by polling the relay namespace. Each FindEndpoints
 * call lists the current relays and fires Added for every one of them, even those already
 * reported. It then fires Removed for relays seen on the previous call but missing now. _relayUris
 * carries the previous call's set between calls. The async variant runs the same work
 * synchronously.
 */
using Elretra.Discovery.Infrastructure;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;

namespace Elretra.Tools.Helpers.Wcf.AzureRelay
{
	public class RelayDiscoveryMethod : IDiscoveryMethod, IDisposable
	{
		private IDiscoveryOutput _discoveryOutput = null;

		public bool IsEnabled { get; } = true;

		public bool UseAsync { get; }

		private HashSet<string> _relayUris = null;

		public RelayDiscoveryMethod(IDiscoveryOutput discoveryOutput)
		{
			_discoveryOutput = discoveryOutput;
			IsEnabled = ConfigHelper.GetBoolSetting("DiscoverViaRelay", IsEnabled);
		}

		public bool StartMonitoring()
		{
			return false;
		}

		public void FindEndpoints()
		{
			try
			{
				var relayInfo = new AzureWCFRelay();
				// Uses the implicit bool conversion, so nothing is queried unless credentials were
				// found in the registry.
				if (relayInfo)
				{
					if (_relayUris == null)
					{
						_relayUris = new HashSet<string>();
					}
					var newRelayUris = new HashSet<string>();
					foreach (string s in relayInfo.ListRelays())
					{
						newRelayUris.Add(s);
						// Whatever is still in _relayUris after this loop has disappeared since the
						// last call.
						_relayUris.Remove(s);
						_discoveryOutput.FireEndpointChange(
						     new EndpointAddress(s),
						     DiscoveryEndpointChange.Added);
					}

					foreach (string s in _relayUris)
					{
						_discoveryOutput.FireEndpointChange(
						     new EndpointAddress(s),
						     DiscoveryEndpointChange.Removed);
					}

					_relayUris = newRelayUris;
				}
			}
			catch (Exception ex)
			{
				// Errors from ListRelays end here, so a failed poll leaves _relayUris unchanged
				// for the next call.
				_discoveryOutput.Ts.TraceException(ex, "FindEndpoints");
			}
		}

		public Task FindEndpointsAsync()
		{
			FindEndpoints();
			return Task.CompletedTask;
		}

		public void Dispose()
		{
		}
	}
}
