/*
 * Holds the script function names that DownloadControlCallback runs, one for each download-control
 * notification; a null or blank name skips that script call.
 */
namespace Elretra.Pcmover.CSCS.Pcmover
{
    public class DownloadControlCallbacks
    {
        public string DisplayDownloadError { get; set; }
        public string DownloadCompleted { get; set; }
        public string PackageUpdated { get; set; }
        public string TimeToReboot { get; set; }
    }
}
