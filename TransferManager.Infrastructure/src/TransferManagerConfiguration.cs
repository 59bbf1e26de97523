using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;

namespace TransferManager.Infrastructure
{
    public interface ITransferManagerConfiguration
    {
        /// <summary>
        /// The computers come from the mock engine instead of the network.
        /// </summary>
        bool UseMock { get; }

        bool UseTransferManager { get; }

        bool UsePolicyManager { get; }

        bool UseVpro { get; }

        bool UseScript { get; }

        /// <summary>
        /// Where each transfer gets a folder for its logs and reports.
        /// </summary>
        string WorkFolder { get; }

        PcmoverEdition PcmoverEngineEdition { get; }
    }

    /// <summary>
    /// The configuration from the application's settings of the same names.
    /// </summary>
    public class TransferManagerConfiguration : ITransferManagerConfiguration
    {
        public bool UseMock { get; set; } = ConfigHelper.GetBoolSetting(nameof(UseMock), false);

        public bool UseTransferManager { get; set; } = ConfigHelper.GetBoolSetting(nameof(UseTransferManager), true);

        public bool UsePolicyManager { get; set; } = ConfigHelper.GetBoolSetting(nameof(UsePolicyManager), true);

        public bool UseVpro { get; set; } = ConfigHelper.GetBoolSetting(nameof(UseVpro), true);

        public bool UseScript { get; set; } = ConfigHelper.GetBoolSetting(nameof(UseScript), true);

        public string WorkFolder { get; set; } = ConfigHelper.GetStringSetting(nameof(WorkFolder),
            System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Elretra", "TransferManager"));

        public PcmoverEdition PcmoverEngineEdition { get; set; } =
            System.Enum.TryParse(ConfigHelper.GetStringSetting(nameof(PcmoverEngineEdition), null), out PcmoverEdition edition) ? edition : PcmoverEdition.Enterprise;
    }
}
