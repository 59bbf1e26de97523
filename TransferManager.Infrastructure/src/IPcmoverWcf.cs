using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;

namespace TransferManager.Infrastructure
{
    /// <summary>
    /// The computers' service endpoints that this program knows, and the connections to them.
    /// </summary>
    public interface IPcmoverWcf
    {
        LlTraceSource Ts { get; }

        IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints();

        void AddEndpointData(PcmoverEndpointAddress pcmAddress);

        void RemoveEndpointData(PcmoverEndpointAddress pcmAddress);

        void AllowHost(string hostName);

        void RemoveHostEndpoints(string hostName);

        void RemoveEndpoint(EndpointAddress endpointAddress);

        void RefreshDiscovery();

        void StopDiscovery();

        /// <summary>
        /// MockPcmoverWcf returns null here and from the connect methods it does not serve, so
        /// callers must allow for a null connector or connection.
        /// </summary>
        IConnectToService GetConnector(EndpointAddress endpointAddress);

        /// <summary>
        /// Needs both the loader UI and the loader service endpoints of the computer.
        /// </summary>
        Task<IPcmoverLoaderConnection> ConnectToLoaderAsync(EndpointAddress uiEndpointAddress, EndpointAddress serviceEndpointAddress);

        Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress);

        Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback);

        Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress, IPcmoverControlCallback callback);

        Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress, IDownloadMonitorCallback callback);

        Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback);
    }

    /// <summary>
    /// The computers being watched; disposing stops watching them.
    /// </summary>
    public interface IPcmMonitorCollection : System.IDisposable
    {
    }
}
