using System;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverUnified.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A connection to one of a computer's services; closed once Close or Dispose is called.
    /// </summary>
    public interface IServiceConnection : IDisposable
    {
        /// <summary>
        /// The mock connections return null from their interface properties once this is false, so
        /// check it, or check for null, before use.
        /// </summary>
        bool IsOpen { get; }

        void Close();
    }

    public interface IPcmoverQueryConnection : IServiceConnection
    {
        IPcmoverQuery QueryInterface { get; }
    }

    /// <summary>
    /// Each level extends the one below, so a control connection also gives the monitor and query
    /// interfaces.
    /// </summary>
    public interface IPcmoverMonitorConnection : IPcmoverQueryConnection
    {
        IPcmoverMonitor MonitorInterface { get; }
    }

    public interface IPcmoverControlConnection : IPcmoverMonitorConnection
    {
        IPcmoverControl ControlInterface { get; }
    }

    public interface IPcmoverLoaderConnection : IServiceConnection
    {
        IPcmoverLoaderBase LoaderInterface { get; }
    }

    public interface IDownloadQueryConnection : IServiceConnection
    {
        IDownloadQuery QueryInterface { get; }
    }

    public interface IDownloadMonitorConnection : IDownloadQueryConnection
    {
        IDownloadMonitor MonitorInterface { get; }
    }

    public interface IPcmoverUnifiedConnection : IServiceConnection
    {
        IPcmoverUnified UnifiedInterface { get; }

        string HostName { get; }
    }
}
