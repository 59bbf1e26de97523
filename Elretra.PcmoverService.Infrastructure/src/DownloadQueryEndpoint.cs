using System;
using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The download service's query endpoint.
    /// </summary>
    public class DownloadQueryEndpoint : LlEndpoint
    {
        public DownloadQueryEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "downloadservice";
            Contract = new ContractInfo(typeof(IDownloadQuery), "query", ContractConstants.ContractVersion);
            // Query 29729, monitor 29730 and control 29731: each downloadservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29729);
        }
    }
}
