using Elretra.Download.Contracts;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// Opens the engine's control channel and then the download service's, to the same computer.
    /// </summary>
    public interface IConnectToService : IConnectToPcmoverService
    {
        IDownloadControl ConnectToDownloadControl(IDownloadControlCallback callback);
    }
}
