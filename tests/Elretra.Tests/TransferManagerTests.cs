using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Discovery.Infrastructure;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using PCmover.Infrastructure;
using Prism.Events;
using TransferManager.Computers;
using TransferManager.Computers.AddedComputers;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.DiscoveryEvents;
using TransferManager.MockServices;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;
using TransferManager.Services;
using Unity;
using Xunit;
using State = TransferManager.PcmMonitors.Computers.PcmMonitorState.MonitorState;

namespace Elretra.Tests
{
    public class TransferManagerTests
    {
        private static readonly LlTraceSource Ts = new LlTraceSource("test");

        /// <summary>
        /// The console's modules in a Unity container with the Prism event aggregator.
        /// </summary>
        private static IUnityContainer Console(bool useMock)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance(Ts);
            container.RegisterInstance<ITransferManagerConfiguration>(new TransferManagerConfiguration { UseMock = useMock });
            container.Resolve<ServicesModule>().Initialize();
            container.Resolve<MockServicesModule>().Initialize();
            container.Resolve<PcmMonitorsModule>().Initialize();
            container.Resolve<ComputersModule>().Initialize();
            return container;
        }

        [Fact]
        public async Task ComputerAddedByHandIsWatchedUntilRemoved()
        {
            // A running loader host gives the added computer a loader that answers.
            var loader = new PcmoverLoadManager(new LoaderServiceTests.Notify()) { PcmoverPath = Environment.CurrentDirectory };
            var host = loader.CreateServiceHost();
            var container = Console(false);
            try
            {
                using (new StandInProcess("PcmoverEngine.exe", 29728))
                using (new StandInProcess("DownloadService.exe", 29730))
                {
                    var monitors = (PcmMonitorCollection)container.Resolve<IPcmMonitorCollection>();
                    var computers = container.Resolve<AddedComputerCollection>();
                    // An empty host name is refused and adds no monitor.
                    Assert.False(computers.AddComputer("", SchemeHelper.ConnectionType.Wcf));
                    Assert.True(computers.AddComputer("localhost", SchemeHelper.ConnectionType.Wcf));
                    var mon = Assert.Single(monitors.GetMonitorList());
                    // The host name is stored in upper case.
                    Assert.Equal("LOCALHOST", mon.HostName);
                    // Loader info arrives asynchronously, so it is polled for rather than read at
                    // once.
                    Wait.Until(() => mon.ThisMachineInfo != null, "loader info", 30);
                    // While only the loader is known, the monitor reports the load state, and
                    // nothing is loaded yet.
                    Assert.Equal(State.UseLoadState, mon.MonitorState.State);
                    Assert.Equal(LoadState.NotLoaded, mon.MonitorState.LoadState);
                    Assert.Equal(Environment.MachineName, mon.MachineName);

                    // A unified service announced for it that does not answer is the failure shown.
                    var wcf = container.Resolve<IPcmoverWcf>();
                    var unified = new EndpointAddress("net.tcp://localhost:29725/pcmoverunified/none/none/v2.0056/unified");
                    wcf.AddEndpointData(new PcmoverEndpointAddress(PcmoverEndpointType.Unified, unified, false));
                    Wait.Until(() => mon.MonitorState.State == State.UnifiedFailed, "unified failure", 30);
                    // The endpoint is removed again so that the engine endpoints added next decide
                    // the state.
                    wcf.RemoveEndpoint(unified);

                    // The engine's and the download service's endpoints, as once the loader is ready.
                    computers.AddPcmoverEndpoints("localhost");
                    // Once the engine endpoints are known, the monitor switches from the load
                    // state to the engine's own state.
                    Wait.Until(() => mon.MonitorState.State == State.UsePcmoverState && mon.MonitorState.PcmoverState == PcmoverState.Idle, "engine state", 30);
                    Assert.False(mon.MonitorState.HasController);
                    Assert.False(mon.MonitorState.DownloadStatusInfo.HasController);

                    // Another client becomes controller of the engine, then of the download service.
                    var control = (await mon.GetPcmoverControlConnectionAsync(new EngineCallback())).ControlInterface;
                    Assert.True(control.BecomeController(CallbackState.All));
                    Wait.Until(() => mon.MonitorState.HasController, "engine controller", 30);
                    var download = DownloadTests.Connect(new DownloadTests.DownloadCallback());
                    Assert.True(download.BecomeController(CallbackState.Enable));
                    Wait.Until(() => mon.MonitorState.DownloadStatusInfo.HasController, "download controller", 30);
                    download.Abort();

                    var removed = new List<PcmMonitor>();
                    container.Resolve<IEventAggregator>().GetEvent<TransferManager.PcmMonitors.PcmMonitorEvents.PcmMonitorRemoved>().Subscribe(removed.Add);
                    // The assertions follow Publish with no wait, so the removal must be complete
                    // by the time Publish returns on this thread.
                    container.Resolve<IEventAggregator>().GetEvent<RemoveComputerRequest>().Publish("localhost");
                    Assert.Equal(new[] { mon }, removed);
                    Assert.Empty(monitors.GetMonitorList());
                    // Removing the computer also drops every endpoint known for it.
                    Assert.Empty(container.Resolve<IPcmoverWcf>().GetKnownEndpoints());
                }
            }
            finally
            {
                // Discovery is stopped even when the test fails, so that it does not outlive the
                // container.
                container.Resolve<IPcmoverWcf>().StopDiscovery();
                host.Close();
            }
        }

        [Fact]
        public async Task WithUseMockTheListShowsTheMockEngine()
        {
            // With UseMock set, the list starts with exactly one monitor, for this machine, under
            // its upper-cased name.
            var monitors = (PcmMonitorCollection)Console(true).Resolve<IPcmMonitorCollection>();
            var mon = Assert.Single(monitors.GetMonitorList());
            Assert.Equal(Environment.MachineName.ToUpper(), mon.HostName);
            Wait.Until(() => mon.MonitorState.State == State.UsePcmoverState && mon.MonitorState.PcmoverState == PcmoverState.Idle, "mock state", 30);

            var engine = new PcmMonitorClientEngine(mon, Ts);
            Assert.True((await engine.ConnectToControlAsync(new EngineCallback())).IsConnected);
            Assert.True(engine.BecomeController());
            // The policy is 10017 characters long (8 + 10000 + 9). It is read back whole because
            // the page starts at index 0 and allows up to 100000 characters.
            var policy = new PolicyInfo { PolicyString = "<policy>" + new string('x', 10000) + "</policy>" };
            // The error text is passed as the assertion message, so a failure says why.
            Assert.True(engine.InitPcmover(PcmoverEdition.Enterprise, policy, out var error), error);
            Assert.Equal(policy.PolicyString, engine.ControlInterface.GetPolicy(new RequestedPage { StartIndex = 0, MaxCount = 100000 }));
            Wait.Until(() => mon.MonitorState.PcmoverState == PcmoverState.Ready && mon.MonitorState.HasController, "mock engine initialized", 30);
            monitors.Dispose();
        }

        [Fact]
        public void MonitorConnectionClosesWithItsEndpointAndReplaysWhenItComesBack()
        {
            var container = Console(true);
            var wcf = container.Resolve<IPcmoverWcf>();
            var monitors = (PcmMonitorCollection)container.Resolve<IPcmMonitorCollection>();
            var mon = monitors.GetMonitorList().Single();
            Wait.Until(() => mon.MonitorState.PcmoverConnectionState == PcmMonitorState.ConnectionState.Succeeded, "connected", 30);
            var monitorEndpoint = mon.Model.Endpoints.PcmoverMonitorEndpoint;

            // Removing the monitor endpoint closes the connection but keeps the same monitor
            // object in the list.
            wcf.RemoveEndpoint(monitorEndpoint);
            Assert.Same(mon, monitors.GetMonitorList().Single());
            // The fixed sleeps give any late status update time to arrive before the test asserts
            // that none did.
            Thread.Sleep(1000);
            var control = mon.GetPcmoverControlConnectionAsync(new EngineCallback()).Result.ControlInterface;
            Assert.True(control.BecomeController(CallbackState.All));
            Thread.Sleep(1000);
            Assert.False(mon.MonitorState.HasController);

            // When the endpoint comes back, the monitor reads the status again and so picks up the
            // claim made while it was disconnected.
            wcf.AddEndpointData(new PcmoverEndpointAddress(PcmoverEndpointType.PcmoverMonitor, monitorEndpoint, false));
            Wait.Until(() => mon.MonitorState.HasController, "status read again", 30);
            monitors.Dispose();
        }

        [Fact]
        public void UnifiedEndpointPrefersServiceBusThenTcpThenWmiThenEma()
        {
            PcmoverEndpointAddress Unified(string scheme) =>
                new PcmoverEndpointAddress(PcmoverEndpointType.Unified, new EndpointAddress(scheme + "://host/pcmoverunified/none/none/v2.0056/unified"), false);
            var endpoints = new PcmoverEndpoints();
            var ema = Unified("ema");
            var wmi = Unified("wmi");
            var tcp = Unified("net.tcp");
            var sb = Unified("sb");

            // The unified endpoint is chosen by scheme, sb before net.tcp before wmi before ema,
            // whatever the order the endpoints are set in.
            endpoints.Set(ema);
            Assert.Equal(ema.Address, endpoints.UnifiedEndpoint);
            endpoints.Set(tcp);
            endpoints.Set(wmi);
            Assert.Equal(tcp.Address, endpoints.UnifiedEndpoint);
            endpoints.Set(sb);
            Assert.True(endpoints.Matches(sb));
            Assert.Equal(sb.Address, endpoints.UnifiedEndpoint);
            endpoints.Remove(sb);
            endpoints.Remove(tcp);
            Assert.Equal(wmi.Address, endpoints.UnifiedEndpoint);
            // A net.pipe endpoint never displaces wmi.
            endpoints.Set(Unified("net.pipe"));
            Assert.Equal(wmi.Address, endpoints.UnifiedEndpoint);
            Assert.True(endpoints.HasAny);
            // Only unified endpoints were set, so there is no engine endpoint.
            Assert.False(endpoints.HasPcmoverEndpoint);

            // ServiceBusFirst is static and shared by all tests, so it is restored in finally.
            SbAndTcpEndpoint.ServiceBusFirst = false;
            try
            {
                var tcpFirst = new PcmoverEndpoints();
                tcpFirst.Set(sb);
                tcpFirst.Set(tcp);
                Assert.Equal(tcp.Address, tcpFirst.UnifiedEndpoint);
            }
            finally
            {
                SbAndTcpEndpoint.ServiceBusFirst = true;
            }
        }

        [Fact]
        public void DiscoveredHostsAreIgnoredOnceRemovedUntilAllowedAgain()
        {
            var eventAggregator = new EventAggregator();
            var found = new List<PcmoverEndpointAddress>();
            eventAggregator.GetEvent<EndpointFound>().Subscribe(found.Add);
            var wcf = new PcmoverWcf(eventAggregator, Ts);
            try
            {
                var address = new EndpointAddress("net.tcp://otherhost:29727/pcmoverservice/none/none/v2.0056/monitor");
                // An endpoint with another contract version is not reported.
                wcf.FireEndpointChange(new EndpointAddress("net.tcp://otherhost:29727/pcmoverservice/none/none/v1.0000/monitor"), DiscoveryEndpointChange.Added);
                Assert.Empty(found);
                wcf.FireEndpointChange(address, DiscoveryEndpointChange.Added);
                Assert.Equal(PcmoverEndpointType.PcmoverMonitor, Assert.Single(found).Type);

                // Hosts are matched without regard to case: "OtherHost" removes "otherhost".
                eventAggregator.GetEvent<RemoveComputerRequest>().Publish("OtherHost");
                Assert.Empty(wcf.GetKnownEndpoints());
                // Once removed, the host stays ignored on rediscovery until AllowHost is called.
                wcf.FireEndpointChange(address, DiscoveryEndpointChange.Added);
                Assert.Single(found);

                wcf.AllowHost("otherhost");
                wcf.FireEndpointChange(address, DiscoveryEndpointChange.Added);
                Assert.Equal(2, found.Count);
                Assert.Single(wcf.GetKnownEndpoints());
            }
            finally
            {
                wcf.StopDiscovery();
            }
        }
    }
}
