/*
 * Sets up the IPcmoverLoaderUi endpoint in the same way as the service endpoint, with the same
 * contract name and version constants but the UI base name.
 */
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers.Wcf;
using System;
using System.Collections.Generic;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderUiEndpoint : LlEndpoint
    {
        public PcmoverLoaderUiEndpoint(IEnumerable<BindingFactory> factories) : base(factories)
        {
            BaseName = ContractConstants.BaseNameUi;

            Contract = new ContractInfo(typeof(IPcmoverLoaderUi), ContractConstants.LoadContractName, ContractConstants.ContractVersion);

            SetPort(Uri.UriSchemeNetTcp, 29722);
        }
    }
}
