using System;
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The engine's control endpoint.
    /// </summary>
    public class PcmoverControlEndpoint : LlEndpoint
    {
        public PcmoverControlEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "pcmoverservice";
            Contract = new ContractInfo(typeof(IPcmoverControl), "control", ContractConstants.ContractVersion);
            // Control 29728, monitor 29727 and query 29726: each pcmoverservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29728);
        }
    }
}
