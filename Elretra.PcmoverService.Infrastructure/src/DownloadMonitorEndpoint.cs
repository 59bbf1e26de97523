using System;
using System.Collections.Generic;
using Elretra.Download.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverService.Infrastructure
{
    /// <summary>
    /// The download service's monitor endpoint.
    /// </summary>
    public class DownloadMonitorEndpoint : LlEndpoint
    {
        public DownloadMonitorEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = "downloadservice";
            Contract = new ContractInfo(typeof(IDownloadMonitor), "monitor", ContractConstants.ContractVersion);
            // Monitor 29730, query 29729 and control 29731: each downloadservice contract listens
            // on its own net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29730);
        }
    }
}
