using System;
using System.Collections.Generic;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverUnified.Infrastructure {
    public class PcmoverUnifiedEndpoint : LlEndpoint {
        public PcmoverUnifiedEndpoint(IEnumerable<BindingFactory> factories) : base(factories) {
            BaseName = ContractConstants.BaseName;
            // Only the net.tcp scheme gets a port here, so clients and the host must both agree on
            // 29725.
            SetPort(Uri.UriSchemeNetTcp, 29725);
            // The contract name and version identify the service; both sides must use matching
            // values.
            Contract = new ContractInfo(typeof(IPcmoverUnified), ContractConstants.ContractName, ContractConstants.ContractVersion);
        }
    }
}
