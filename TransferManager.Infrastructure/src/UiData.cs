using System;
using System.Diagnostics;
using System.IO;
using IntelEMA;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The names of the shell's regions.
    /// </summary>
    public static class RegionNames
    {
        public const string ServicesRegion = "ServicesRegion";
        public const string TransfersRegion = "TransfersRegion";
        public const string ConfigureTransferRegion = "ConfigureTransferRegion";
        public const string ScriptRegion = "ScriptRegion";
        public const string VproRegion = "VproRegion";
        public const string PcmoverUiRegion = "PcmoverUiRegion";
    }

    /// <summary>
    /// A script exchange with one EMA computer: its script instance and interpreter, the command
    /// and its result.
    /// </summary>
    public class ScriptData
    {
        public string computerID { get; set; }
        public int scriptID { get; set; }
        public string interpeterID { get; set; }
        public string eventID { get; set; }
        public string scriptCommand { get; set; }
        public ScriptReturnedData scriptResult { get; set; }
    }

    /// <summary>
    /// A tab's content that is told when its tab is shown or hidden.
    /// </summary>
    public interface ITabActiveAware
    {
        bool IsActive { get; set; }
    }

    /// <summary>
    /// A policy file, shown by its name.
    /// </summary>
    public class PolicyFileName
    {
        public PolicyFileName(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string Name => Path.GetFileNameWithoutExtension(FilePath);

        public override string ToString() => Name;
    }

    /// <summary>
    /// A transfer's report file, opened by the program the system has for it.
    /// </summary>
    public class Reports
    {
        public Reports(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string Name => Path.GetFileName(FilePath);

        public void Open() => Process.Start(new ProcessStartInfo(FilePath) { UseShellExecute = true });

        public override string ToString() => Name;
    }

    /// <summary>
    /// The transfers this console drives; disposing ends them.
    /// </summary>
    public interface ITransferCollection : IDisposable
    {
        bool IsDrivingAnyTransfers { get; }
    }

    /// <summary>
    /// A view model that is told when its view has loaded.
    /// </summary>
    public interface ILoaded
    {
        void OnLoaded(System.Windows.Controls.UserControl view);
    }

    /// <summary>
    /// A power action for one EMA computer.
    /// </summary>
    public class PowerData
    {
        public int powerIndex;
        public string computerID;
    }
}
