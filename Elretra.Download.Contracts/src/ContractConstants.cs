using System.Runtime.Serialization;

[assembly: ContractNamespace(Elretra.Download.Contracts.ContractConstants.Namespace, ClrNamespace = "Elretra.Download.Contracts")]

namespace Elretra.Download.Contracts
{
    public class ContractConstants
    {
        /// <summary>
        /// Part of the namespace, so clients built against another version cannot talk to this one.
        /// </summary>
        public const string ContractVersion = "v2.0056";

        public const string Namespace = "http://elretra.com/services/downloadcontracts/" + ContractVersion;
    }
}
