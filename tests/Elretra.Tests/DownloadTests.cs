using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using DownloadService;
using Elretra.Download.Contracts;
using Elretra.Download.Proxies;
using Elretra.Download.Service;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// Reentrant callbacks with no synchronization context let a callback arrive while the test
        /// thread waits inside a service call, instead of deadlocking.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        public class DownloadCallback : IDownloadControlCallback
        {
            public readonly BlockingCollection<DownloadStatusInfo> Statuses = new BlockingCollection<DownloadStatusInfo>();
            public void DownloadStatusChanged(DownloadStatusInfo statusInfo) => Statuses.Add(statusInfo);
            public void DisplayDownloadError(IEnumerable<string> FailedPackages) { }
            public void DownloadCompleted(bool restart) { }
            public void PackageUpdated(DownloadPackage package) { }
            public void TimeToReboot() { }
        }

        internal static DownloadControlClient Connect(DownloadCallback callback)
        {
            var endpoint = new DownloadControlEndpoint(new ServiceBindingFactories_Framework());
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            var client = new DownloadControlClient(new InstanceContext(callback), endpoint.Binding, endpoint.EndpointAddress);
            client.Open();
            return client;
        }

        [Fact]
        public void DownloadServiceHasOneControllerAndTellsItsMonitors()
        {
            var ts = new LlTraceSource("test");
            var host = LlServiceHost.CreateHost(() => new DownloadServiceHost(new DownloadManager(ts), ts), true);
            try
            {
                var events = new DownloadCallback();
                var first = Connect(events);
                Assert.Equal(typeof(DownloadManager).Assembly.GetName().Version, first.GetDownloadVersion());
                Assert.False(first.GetDownloadStatus().HasController);
                // Monitor callbacks are enabled before BecomeController, so the status change
                // caused by gaining control reaches events. TryTake waits up to 10 s for it.
                first.ConfigureMonitorCallbacks(CallbackState.Enable);
                Assert.True(first.BecomeController(CallbackState.Enable));
                Assert.True(events.Statuses.TryTake(out var status, TimeSpan.FromSeconds(10)));
                Assert.True(status.HasController);

                var second = Connect(new DownloadCallback());
                Assert.False(second.BecomeController(CallbackState.Enable));
                // Any session other than the controller gets a fault here, while the controller
                // gets an empty list.
                Assert.Throws<FaultException<ExceptionDetail>>(() => second.GetDownloadPackages());
                Assert.Empty(first.GetDownloadPackages());
                second.Abort();
                first.Abort();
            }
            finally
            {
                // Abort in finally tears the host down even when an assertion failed with clients
                // still open.
                host.Abort();
            }
        }

        private class Callback
        {
            public int Calls;
            public bool Fails;
            public void Call()
            {
                Calls++;
                if (Fails)
                    throw new CommunicationException();
            }
        }

        [Fact]
        public void MonitorsGetOnlyWhatTheyEnabledAndFailingOnesAreDropped()
        {
            var monitors = new MonitorCallbackManager<Callback>(null);
            Callback on = new Callback(), off = new Callback(), failing = new Callback { Fails = true };
            monitors.Configure(CallbackState.Enable, "on", on);
            monitors.Configure(CallbackState.Disable, "off", off);
            monitors.Configure(CallbackState.Enable, "failing", failing);

            // With true a monitor that throws is kept; with false it is dropped. So failing counts
            // only 2 of the 3 calls.
            monitors.Call(cb => cb.Call(), true);
            monitors.Call(cb => cb.Call(), false);
            monitors.Call(cb => cb.Call(), false);

            Assert.Equal(3, on.Calls);
            Assert.Equal(0, off.Calls);
            Assert.Equal(2, failing.Calls);
            // Configuring None removes "on", so later calls skip it.
            monitors.Configure(CallbackState.None, "on", null);
            monitors.Call(cb => cb.Call(), false);
            Assert.Equal(3, on.Calls);
        }

        [Fact]
        public void OnlyTheControllerUsesControlAndAFailedCallbackReleasesIt()
        {
            // Both managers share one state, so only one controller exists across the two
            // sessions.
            var state = new ControlCallbackStateData<Callback>(new object());
            var first = new ControlCallbackManager<Callback>(state) { SessionId = "first" };
            var second = new ControlCallbackManager<Callback>(state) { SessionId = "second" };
            var callback = new Callback();

            // The controller starts with control callbacks disabled, so the call at 303 does not
            // reach it.
            Assert.True(first.SetController(callback, null, null, "net.tcp", CallbackState.Disable));
            Assert.False(second.SetController(new Callback(), null, null, "net.tcp", CallbackState.Enable));
            Assert.Throws<UnauthorizedAccessException>(() => second.VerifyControl("CancelPackage"));
            // A session that is not the controller cannot release the controller by stopping.
            second.StopBeingController();
            Assert.True(first.IsController);

            state.CallControlCallback(cb => cb.Call());
            Assert.Equal(0, callback.Calls);
            // Enabling callbacks from a session that is not the controller leaves the controller's
            // callback off.
            second.ConfigureControlCallbacks(CallbackState.Enable);
            state.CallControlCallback(cb => cb.Call());
            Assert.Equal(0, callback.Calls);

            first.ConfigureControlCallbacks(CallbackState.Enable);
            callback.Fails = true;
            // The failing callback leaves HasController true, yet validation then fails and
            // releases first, which lets second take control.
            state.CallControlCallback(cb => cb.Call());
            Assert.True(state.HasController);
            Assert.False(state.ValidateControlCallback());
            Assert.False(first.IsController);
            Assert.True(second.SetController(new Callback(), null, null, "net.tcp", CallbackState.Enable));
        }
    }
}
