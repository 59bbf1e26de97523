/*
 * Holds the names and version string used by the service contracts; the Namespace value ends with
 * ContractVersion, so changing one means changing the other.
 */
namespace Elretra.PcmoverUnified.Contracts
{
    public class ContractConstants
    {
        public const string ContractVersion = "v2.0056";
        public const string Namespace = "http://pcmover.example/services/unifiedcontracts/v2.0056";
        public const string BaseName = "pcmoverunified";
        public const string ContractName = "unified";
    }
}
