using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The engine's monitor endpoint.
    /// </summary>
    public class PcmoverMonitorEndpoint : LlEndpoint
    {
        public PcmoverMonitorEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "pcmoverservice";
            Contract = new ContractInfo(typeof(IPcmoverMonitor), "monitor", ContractConstants.ContractVersion);
            // Monitor 29727, query 29726 and control 29728: each pcmoverservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29727);
        }
    }
}
