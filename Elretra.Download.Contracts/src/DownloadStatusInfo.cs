namespace Elretra.Download.Contracts
{
    public enum DownloadState
    {
        Idle,
        Downloading
    }

    public class DownloadStatusInfo
    {
        public DownloadState State { get; set; }
        /// <summary>
        /// Reports whether some session is the controller now.
        /// </summary>
        public bool HasController { get; set; }
    }

    public class DownloadPackage
    {
        public string Name { get; set; }
    }
}
