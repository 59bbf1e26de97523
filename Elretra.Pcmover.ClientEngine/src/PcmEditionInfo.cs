using Elretra.Pcmover.Contracts;

namespace Elretra.Pcmover.Edition
{
    /// <summary>
    /// The edition that this program checks licences for: the console runs the Enterprise edition.
    /// </summary>
    public class PcmEditionInfo
    {
        public static PcmEditionInfo CurrentInfo { get; } = new PcmEditionInfo();

        public PcmoverEditionId EditionId { get; } = new PcmoverEditionId { Edition = PcmoverEdition.Enterprise };

        /// <summary>
        /// How the engine validates the serial number; 0 is its usual check.
        /// </summary>
        public int ValidateType { get; }
    }
}
