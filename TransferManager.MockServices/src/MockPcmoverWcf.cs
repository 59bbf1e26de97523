using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.DiscoveryEvents;

namespace TransferManager.MockServices
{
    /// <summary>
    /// The console's services when it runs on the mock engine: one computer, this one, whose
    /// engine is a MockPcmoverService in this process; it has no loader, download or unified
    /// service, and nothing is discovered.
    /// </summary>
    public class MockPcmoverWcf : IPcmoverWcf
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly MockPcmoverService _service;
        private readonly List<PcmoverEndpointAddress> _endpoints;

        public MockPcmoverWcf(IEventAggregator eventAggregator, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            Ts = ts;
            _service = new MockPcmoverService(ts);
            var host = _service.ThisMachine.NetName;
            // The types are given directly, not read from the addresses; the path uses the type's
            // name, which for these values with two names may be either name.
            _endpoints = new[] { PcmoverEndpointType.PcmoverQuery, PcmoverEndpointType.PcmoverMonitor, PcmoverEndpointType.PcmoverControl }
                .Select(type => new PcmoverEndpointAddress(type, new EndpointAddress($"net.tcp://{host}/mock/{type}"), false))
                .ToList();
        }

        public LlTraceSource Ts { get; }

        public IEnumerable<PcmoverEndpointAddress> GetKnownEndpoints()
        {
            // A copy taken under the lock, so callers can enumerate while endpoints are added or
            // removed.
            lock (_endpoints)
                return _endpoints.ToList();
        }

        public void AddEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            // Null is ignored. Duplicates are not checked: the same address added twice is listed
            // twice and published twice.
            if (pcmAddress == null)
                return;
            lock (_endpoints)
                _endpoints.Add(pcmAddress);
            // Published outside the lock, so handlers can call back into this class.
            _eventAggregator.GetEvent<EndpointFound>().Publish(pcmAddress);
        }

        public void RemoveEndpointData(PcmoverEndpointAddress pcmAddress)
        {
            if (pcmAddress != null)
                RemoveWhere(e => e.Address.Uri == pcmAddress.Address.Uri);
        }

        /// <summary>
        /// Host names are compared without regard to case.
        /// </summary>
        public void RemoveHostEndpoints(string hostName) => RemoveWhere(e => string.Compare(e.HostName, hostName, true) == 0);

        public void RemoveEndpoint(EndpointAddress endpointAddress) => RemoveWhere(e => e.Address == endpointAddress);

        private void RemoveWhere(System.Predicate<PcmoverEndpointAddress> match)
        {
            List<PcmoverEndpointAddress> removed;
            lock (_endpoints)
            {
                // Found and removed under one lock, so the published list is exactly what was
                // removed; events go out after the lock is released.
                removed = _endpoints.FindAll(match);
                _endpoints.RemoveAll(match);
            }
            foreach (var address in removed)
                _eventAggregator.GetEvent<EndpointLost>().Publish(address);
        }

        /// <summary>
        /// The mock has one fixed computer, so host filtering and discovery do nothing.
        /// </summary>
        public void AllowHost(string hostName)
        {
        }

        public void RefreshDiscovery()
        {
        }

        public void StopDiscovery()
        {
        }

        public IConnectToService GetConnector(EndpointAddress endpointAddress) => null;

        public Task<IPcmoverLoaderConnection> ConnectToLoaderAsync(EndpointAddress uiEndpointAddress, EndpointAddress serviceEndpointAddress) =>
            Task.FromResult<IPcmoverLoaderConnection>(null);

        public Task<IPcmoverQueryConnection> ConnectToPcmoverQueryAsync(EndpointAddress endpointAddress) =>
            Task.FromResult<IPcmoverQueryConnection>(new MockPcmoverMonitor(_service, null, endpointAddress));

        public Task<IPcmoverMonitorConnection> ConnectToPcmoverMonitorAsync(EndpointAddress endpointAddress, IPcmoverMonitorCallback callback) =>
            Task.FromResult<IPcmoverMonitorConnection>(new MockPcmoverMonitor(_service, callback, endpointAddress));

        public Task<IPcmoverControlConnection> ConnectToPcmoverControlAsync(EndpointAddress endpointAddress, IPcmoverControlCallback callback) =>
            Task.FromResult<IPcmoverControlConnection>(new MockPcmoverControl(_service, callback, endpointAddress));

        public Task<IDownloadMonitorConnection> ConnectToDownloadMonitorAsync(EndpointAddress endpointAddress, IDownloadMonitorCallback callback) =>
            Task.FromResult<IDownloadMonitorConnection>(null);

        public Task<IPcmoverUnifiedConnection> ConnectToUnifiedAsync(EndpointAddress endpointAddress, IPcmoverUnifiedCallback callback) =>
            Task.FromResult<IPcmoverUnifiedConnection>(null);
    }
}
