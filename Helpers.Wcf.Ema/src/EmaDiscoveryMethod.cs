/*
 * Discovers endpoints by asking EMAdata for script computers and reporting each one as an added
 * endpoint through the discovery output. It stays off unless the "DiscoverViaEma" setting enables
 * it, and only then does the constructor create the EMAdata instance that FindEndpointsAsync
 * checks for. Only the async path works: monitoring is declined and the synchronous call throws.
 */
using Elretra.Discovery.Infrastructure;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.Pcmover.ScriptApi;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Helpers.Wcf.Ema
{
    public class EmaDiscoveryMethod : IDiscoveryMethod, IDisposable
    {
        /// <summary>
        /// Shared sink for both tracing and endpoint notifications.
        /// </summary>
        private readonly IDiscoveryOutput _discoveryOutput;
        protected LlTraceSource Ts { get { return _discoveryOutput.Ts; } }

        public bool IsEnabled { get; } = false;
        public bool UseAsync { get; } = true;

        private readonly EMAdata emaData = null;

        public EmaDiscoveryMethod(IDiscoveryOutput discoveryOutput)
        {
            _discoveryOutput = discoveryOutput;
            // The initializer value false is passed as the fallback for the setting.
            IsEnabled = ConfigHelper.GetBoolSetting("DiscoverViaEma", IsEnabled);
            if(IsEnabled)
            {
                emaData = new EMAdata("EMADiscoveryMethod");
            }
        }

        public bool StartMonitoring()
        {
            //There is nothing to monitor; we need to query. Return false
            return false;
        }

        public async Task FindEndpointsAsync()
        {
            try
            {
                // If either check fails, nothing is fired and the call returns without error.
                if(emaData != null && EMAdata.emapi != null)
                {
                    List<string> scriptComputers = await EMAdata.GetScriptComputers();

                    foreach (string scriptComputer in scriptComputers)
                    {
                        _discoveryOutput.FireEndpointChange(CreateEndpointAddress(scriptComputer), DiscoveryEndpointChange.Added);
                    }

                }
            }
            catch(Exception ex)
            {
                // Failures are traced rather than rethrown, so endpoints already fired before a
                // failure stay added.
                Ts.TraceException(ex, "FindEndpointsAsync");
            }
        }

        public void FindEndpoints()
        {
            throw new NotImplementedException("EmaDiscoveryMethod.FindEndpoints is not implemented. Please call FindEndpointsAsync.");
        }

        private EndpointAddress CreateEndpointAddress(string host)
        {
            // A fresh factory collection holding only the EMA binding factory is built for each
            // host and handed to the endpoint.
            ServiceBindingFactories_Framework bindingFactories = new ServiceBindingFactories_Framework
            {
                new EmaBindingFactory()
            };
            var endpoint = new PcmoverUnifiedEndpoint(bindingFactories);
            endpoint.Host = host;
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(EmaBinding), null);

            return endpoint.EndpointAddress;
        }

        public void Dispose()
        {
        }
    }
}
