using System;
using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The download service's control endpoint.
    /// </summary>
    public class DownloadControlEndpoint : LlEndpoint
    {
        public DownloadControlEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "downloadservice";
            Contract = new ContractInfo(typeof(IDownloadControl), "control", ContractConstants.ContractVersion);
            // Control 29731, monitor 29730 and query 29729: each downloadservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29731);
        }
    }
}
