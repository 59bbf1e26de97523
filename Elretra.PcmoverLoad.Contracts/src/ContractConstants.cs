/*
 * Holds the shared names for the loader's WCF contracts; the namespace embeds the contract
 * version.
 */
namespace Elretra.PcmoverLoad.Contracts
{
    public class ContractConstants
    {
        public const string ContractVersion = "v2.0056";

        /// <summary>
        /// Editing ContractVersion changes this namespace, so both ends must use the same value.
        /// </summary>
        public const string Namespace = @"http://elretra.com/services/pcmoverloadercontracts/" + ContractVersion;
        public const string BaseNameService = "pcmoverloaderservice";
        public const string BaseNameUi = "pcmoverloaderui";

        public const string LoadContractName = "load";
    }
}
