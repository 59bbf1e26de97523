using System.Runtime.Serialization;

[assembly: ContractNamespace(Elretra.Pcmover.Contracts.ContractConstants.Namespace, ClrNamespace = "Elretra.Pcmover.Contracts")]

namespace Elretra.Pcmover.Contracts
{
    public class ContractConstants
    {
        /// <summary>
        /// Part of the namespace, so clients built against another version cannot talk to this one.
        /// </summary>
        public const string ContractVersion = "v2.0056";

        public const string Namespace = "http://elretra.com/services/contracts/" + ContractVersion;
    }
}
