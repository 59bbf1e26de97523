using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;
using Elretra.Download.Contracts;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.PcmoverUnified.Infrastructure;
using Elretra.PcmoverUnified.Proxies;
using Elretra.PcmoverUnified.Service;
using Elretra.PcmoverUnified.WcfService;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests
{
    public class UnifiedTests
    {
        /// <summary>
        /// Queues each change, so a test can take the changes in order with a timeout and check
        /// that no extra one came.
        /// </summary>
        public class TopCallback : ITopUnifiedCallback
        {
            public readonly BlockingCollection<AvailablePcmoverContracts> Changes = new BlockingCollection<AvailablePcmoverContracts>();
            public void AvailableContractsChanged(AvailablePcmoverContracts availableContracts) => Changes.Add(availableContracts);
        }

        [Fact]
        public void UnifiedServiceServesItsContractAndFailsForServicesNotFound()
        {
            var service = new UnifiedWcfService(new LlTraceSource("test"));
            var host = service.CreateServiceHost();
            try
            {
                var endpoint = new PcmoverUnifiedEndpoint(new ServiceBindingFactories_Framework());
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                var client = new PcmoverUnifiedClient(
                    new InstanceContext(new PcmoverUnifiedCallback(new TopCallback(), new EngineCallback(), new EngineCallback(), null, null)),
                    endpoint.Binding, endpoint.EndpointAddress);
                client.Open();

                client.ConfigureMonitorCallbacksUnified(CallbackState.Enable);
                Assert.Equal(AvailablePcmoverContracts.None, client.GetAvailableContracts());
                // With no loader found, the call fails with a fault rather than returning empty
                // info.
                var noLoader = Assert.ThrowsAny<FaultException>(() => client.GetLoaderInfo(LoaderInfoFlags.Base));
                Assert.Contains("no loader available", noLoader.Message);
                IPcmoverControl control = client;
                Assert.ThrowsAny<FaultException>(() => control.BecomeController(CallbackState.All));
                // The refused claim was undone, so another session's claim reaches the engine too.
                IPcmoverControl other = new PcmoverUnifiedClient(new InstanceContext(new PcmoverUnifiedCallback(null, null, null, null, null)),
                    endpoint.Binding, endpoint.EndpointAddress);
                Assert.ThrowsAny<FaultException>(() => other.BecomeController(CallbackState.All));
                ((ICommunicationObject)other).Abort();
                client.Abort();
            }
            finally
            {
                // Aborted in finally, so the port is released even when an assertion fails.
                host.Abort();
            }
        }

        /// <summary>
        /// The unified state, with endpoints handed in as discovery would, and an engine reached
        /// over net.tcp where the code would use the named pipe.
        /// </summary>
        private class TestState : UnifiedState
        {
            public TestState() : base(new LlTraceSource("test"))
            {
            }

            /// <summary>
            /// Expose the protected discovery handlers so that tests can announce endpoints by
            /// hand.
            /// </summary>
            public void Found(EndpointDiscoveryMetadata edm) => OnEndpointFound(edm);

            public void Lost(EndpointDiscoveryMetadata edm) => OnEndpointLost(edm);

            public void ConnectEngine()
            {
                var endpoint = new PcmoverControlEndpoint(new ServiceBindingFactories_Framework());
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                // Replaces the engine proxy with a net.tcp client that uses the state's own
                // control callback.
                PcmoverControlProxy = new PcmoverControlClient(new InstanceContext(PcmoverControlCallback), endpoint.Binding, endpoint.EndpointAddress);
                PcmoverControlProxy.Open();
            }
        }

        private class TestSession : UnifiedClient
        {
            /// <summary>
            /// A new id for each session keeps two sessions on one state distinct.
            /// </summary>
            private readonly string _sessionId = Guid.NewGuid().ToString();

            public TestSession(UnifiedState state, IPcmoverUnifiedCallback callback) : base(state)
            {
                CurrentUnifiedCallback = callback;
            }

            public override string CurrentSessionId => _sessionId;
            public override IPcmoverUnifiedCallback CurrentUnifiedCallback { get; }
            public override IIdentity SecurityPrimaryIdentity => null;
            public override WindowsIdentity SecurityWindowsIdentity => null;
            public override string CallerScheme => Uri.UriSchemeNetTcp;
        }

        private static EndpointDiscoveryMetadata Announced(string contract, string ns, string path)
        {
            // The contract version is carried in the namespace, and the address is a named pipe on
            // the local host.
            var edm = new EndpointDiscoveryMetadata
            {
                Address = new EndpointAddress($"net.pipe://{NetworkHelper.LocalHostName}/{path}")
            };
            edm.ContractTypeNames.Add(new XmlQualifiedName(contract, ns));
            return edm;
        }

        [Fact]
        public void AvailableContractsFollowTheEndpointsFound()
        {
            var state = new TestState();
            var top = new TopCallback();
            state.UnifiedMcm.Configure(CallbackState.Enable, "session",
                new PcmoverUnifiedCallback(top, null, null, null, null));
            var engine = Announced("IPcmoverControl", "http://elretra.com/services/contracts/v2.0056", "engine");
            var download = Announced("IDownloadControl", "http://elretra.com/services/downloadcontracts/v2.0056", "download");

            state.Found(engine);
            Assert.True(top.Changes.TryTake(out var contracts, 1000));
            Assert.Equal(AvailablePcmoverContracts.Pcmover, contracts);
            // Announcing the same address again adds no contract, so the next change taken already
            // includes Download.
            state.Found(Announced("IPcmoverControl", "http://elretra.com/services/contracts/v2.0056", "engine"));
            state.Found(download);
            Assert.True(top.Changes.TryTake(out contracts, 1000));
            Assert.Equal(AvailablePcmoverContracts.Pcmover | AvailablePcmoverContracts.Download, contracts);

            // Losing an endpoint that was never found, and finding one of another version, change
            // nothing. Only losing the engine does, and the final count shows that no extra change
            // was queued.
            state.Lost(Announced("IPcmoverControl", "http://elretra.com/services/contracts/v2.0056", "old-engine"));
            state.Found(Announced("IPcmoverControl", "http://elretra.com/services/contracts/v2.0051", "other-version"));
            state.Lost(engine);
            Assert.True(top.Changes.TryTake(out contracts, 1000));
            Assert.Equal(AvailablePcmoverContracts.Download, contracts);
            Assert.Equal(0, top.Changes.Count);
        }

        [Fact]
        public void OnlyTheControllerDrivesTheEngineAndEveryMonitorHearsIt()
        {
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            {
                var state = new TestState();
                // The engine is announced before connecting, so that the state counts it as
                // available.
                state.Found(Announced("IPcmoverControl", "http://elretra.com/services/contracts/v2.0056", "engine"));
                state.ConnectEngine();
                var firstEvents = new EngineCallback();
                var secondEvents = new EngineCallback();
                var first = new TestSession(state, new PcmoverUnifiedCallback(null, firstEvents, firstEvents, null, null));
                var second = new TestSession(state, new PcmoverUnifiedCallback(null, secondEvents, secondEvents, null, null));

                ((IPcmoverMonitor)first).ConfigureMonitorCallbacks(CallbackState.Enable);
                ((IPcmoverMonitor)second).ConfigureMonitorCallbacks(CallbackState.Enable);
                Assert.True(((IPcmoverControl)first).BecomeController(CallbackState.All));
                // The first claim wins, and the second session is refused the controller role
                // along with any write to the engine.
                Assert.False(((IPcmoverControl)second).BecomeController(CallbackState.All));
                Assert.Throws<UnauthorizedAccessException>(() => ((IPcmoverControl)second).SetPublicProperty("key", "refused"));

                ((IPcmoverControl)first).SetPublicProperty("key", "value");
                Assert.Equal("value", firstEvents.WaitFor<KeyValuePair<string, string>>(p => p.Key == "key").Value);
                // The change made by the controller reaches every monitor that enabled its
                // callbacks, including the refused session.
                Assert.Equal("value", secondEvents.WaitFor<KeyValuePair<string, string>>(p => p.Key == "key").Value);
                Assert.Equal("value", second.GetPublicProperty("key"));
                state.PcmoverClient.Abort();
            }
        }
    }
}
