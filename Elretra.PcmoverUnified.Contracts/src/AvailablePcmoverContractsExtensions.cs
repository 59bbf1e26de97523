/*
 * Reports whether a contract set has either loader flag; for example Pcmover | LoaderUi (6) gives
 * true, while Pcmover (4) alone gives false.
 */
namespace Elretra.PcmoverUnified.Contracts
{
    public static class AvailablePcmoverContractsExtensions
    {
        public static bool HasLoader(this AvailablePcmoverContracts apc)
        {
            return (apc & (AvailablePcmoverContracts.LoaderService | AvailablePcmoverContracts.LoaderUi)) != 0;
        }
    }
}
