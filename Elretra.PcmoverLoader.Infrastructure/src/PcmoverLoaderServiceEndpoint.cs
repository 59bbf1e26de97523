/*
 * Sets up the IPcmoverLoaderService endpoint: the binding factories go to the base class, then the
 * base name, contract identity and net.tcp port are set.
 */
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers.Wcf;
using System;
using System.Collections.Generic;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderServiceEndpoint : LlEndpoint
    {
        public PcmoverLoaderServiceEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = ContractConstants.BaseNameService;

            Contract = new ContractInfo(typeof(IPcmoverLoaderService), ContractConstants.LoadContractName, ContractConstants.ContractVersion);

            // This port differs from the UI endpoint's 29722, so the two contracts are not given
            // the same net.tcp port.
            SetPort(Uri.UriSchemeNetTcp, 29724);
        }
    }
}
