using System;
using Elretra.Pcmover.Contracts;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// A connection to one of a computer's services; closed once Close or Dispose is called.
    /// </summary>
    public interface IServiceConnection : IDisposable
    {
        bool IsOpen { get; }

        void Close();
    }

    public interface IPcmoverQueryConnection : IServiceConnection
    {
        IPcmoverQuery QueryInterface { get; }
    }

    public interface IPcmoverMonitorConnection : IPcmoverQueryConnection
    {
        IPcmoverMonitor MonitorInterface { get; }
    }

    public interface IPcmoverControlConnection : IPcmoverMonitorConnection
    {
        IPcmoverControl ControlInterface { get; }
    }
}
