using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The engine's query endpoint.
    /// </summary>
    public class PcmoverQueryEndpoint : LlEndpoint
    {
        public PcmoverQueryEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "pcmoverservice";
            Contract = new ContractInfo(typeof(IPcmoverQuery), "query", ContractConstants.ContractVersion);
            // Query 29726, monitor 29727 and control 29728: each pcmoverservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29726);
        }
    }
}
