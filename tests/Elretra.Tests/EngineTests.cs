using System;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using TransferManager.MockServices;
using Xunit;

namespace Elretra.Tests
{
    public class EngineTests
    {
        internal static PcmoverControlClient Connect(EngineCallback callback)
        {
            var endpoint = new PcmoverControlEndpoint(new ServiceBindingFactories_Framework());
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            var client = new PcmoverControlClient(new InstanceContext(callback), endpoint.Binding, endpoint.EndpointAddress);
            client.Open();
            return client;
        }

        [Fact]
        public void EngineStandInIsDrivenByItsController()
        {
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            {
                var events = new EngineCallback();
                var controller = Connect(events);
                // All callbacks are enabled so that status and activity events reach events.
                Assert.True(controller.BecomeController(CallbackState.All));
                // The policy is sent in two pieces. 17 is the total length (8 for "<Policy>" plus
                // 9 for "</Policy>"), and the flags mark the first and last pieces.
                Assert.True(controller.SetPolicy("<Policy>", 17, true, false));
                Assert.True(controller.SetPolicy("</Policy>", 17, false, true));
                // Indices 2 through 9 of "<Policy></Policy>" are "olicy></".
                Assert.Equal("olicy></", controller.GetPolicy(new RequestedPage { StartIndex = 2, MaxCount = 8 }));

                Assert.Equal(PcmoverState.Initializing, controller.InitPcmoverApp(new InitPcmoverData()));
                events.WaitFor<PcmoverStatusInfo>(s => s.State == PcmoverState.Ready && s.HasController);

                var transferMethod = controller.CreateTransferMethod(TransferMethodType.Network);
                var activity = controller.CreateGetSnapshotActivity(transferMethod);
                events.WaitFor<Tuple<ActivityInfo, MonitorChangeType>>(a => a.Item1.Handle == activity.Handle && a.Item2 == MonitorChangeType.Created);
                controller.StartActivity(activity.Handle);
                // The first int queued is the reply handle of whatever prompt the activity raises.
                // It is answered with 1.
                controller.SendCallbackReply(events.WaitFor<int>(reply => true), 1);
                events.WaitFor<Tuple<ActivityInfo, MonitorChangeType>>(a => a.Item1.Handle == activity.Handle && a.Item1.State == ActivityState.Success);

                var other = Connect(new EngineCallback());
                Assert.False(other.BecomeController(CallbackState.All));
                // A session that is not the controller gets a fault carrying this message.
                var refused = Assert.Throws<FaultException<ExceptionDetail>>(() => other.SetPolicy("x", 1, true, true));
                Assert.Contains("Attempted to call SetPolicy when not the controller", refused.Message);
                other.Abort();
                controller.Abort();
            }
        }

        private static MockPcmoverControl NewSession(MockPcmoverService service) =>
            new MockPcmoverControl(service, new EngineCallback(), null);

        [Fact]
        public void OnlyTheControllerDrivesTheMockEngine()
        {
            var service = new MockPcmoverService(new LlTraceSource("test"));
            var first = NewSession(service);
            var second = NewSession(service);

            // Control calls throw until the session becomes controller.
            Assert.Throws<UnauthorizedAccessException>(() => first.InitPcmoverApp(new InitPcmoverData()));
            Assert.True(first.BecomeController(CallbackState.All));
            Assert.False(second.BecomeController(CallbackState.All));
            // Stopping from the session that is not the controller leaves first in control.
            second.StopBeingController();
            Assert.Throws<UnauthorizedAccessException>(() => second.SetPublicProperty("k", "v"));
            first.SetPublicProperty("k", "v");
            // Public properties are held by the service, so any session reads what the controller
            // set.
            Assert.Equal("v", second.GetPublicProperty("k"));

            // Disposing the controller's session frees control for another.
            first.Dispose();
            Assert.True(second.BecomeController(CallbackState.All));
        }

        [Fact]
        public void PolicyPagesAppendAndSlice()
        {
            var controller = NewSession(new MockPcmoverService(new LlTraceSource("test")));
            controller.BecomeController(CallbackState.All);
            // The policy is empty before any SetPolicy.
            Assert.Equal(string.Empty, controller.GetPolicy(new RequestedPage { StartIndex = 0, MaxCount = 4 }));

            // "abc" and "def" make the 6 characters declared. From index 2 the rest is "cdef", and
            // a start of 6, the length, gives empty.
            controller.SetPolicy("abc", 6, true, false);
            controller.SetPolicy("def", 6, false, true);
            Assert.Equal("cdef", controller.GetPolicy(new RequestedPage { StartIndex = 2, MaxCount = 10 }));
            Assert.Equal(string.Empty, controller.GetPolicy(new RequestedPage { StartIndex = 6, MaxCount = 1 }));

            // A new first piece replaces the earlier policy rather than appending to it.
            controller.SetPolicy("xy", 2, true, true);
            Assert.Equal("xy", controller.GetPolicy(new RequestedPage { StartIndex = 0, MaxCount = 10 }));
        }

        [Fact]
        public void ActivityCreationIsRefusedWithItsReason()
        {
            var service = new MockPcmoverService(new LlTraceSource("test"));
            var controller = NewSession(service);
            controller.BecomeController(CallbackState.All);

            // Creation before the service is Ready fails with NotInitialized instead of throwing.
            var early = controller.CreateDiscoveryActivity(new int[0], 10, "id");
            Assert.Equal(ActivityState.CreationFailed, early.State);
            Assert.Equal((int)CreationFailedReason.NotInitialized, early.FailureReason);

            // Setting the state on the mock stands in for initialization.
            service.State = PcmoverState.Ready;
            var network = controller.CreateTransferMethod(TransferMethodType.Network);
            Assert.NotEqual(0, controller.CreateDiscoveryActivity(new[] { network }, 10, "id").Handle);
            // Only one discovery can exist at a time, so the second is refused as InUse.
            var again = controller.CreateDiscoveryActivity(new[] { network }, 10, "id");
            Assert.Equal((int)CreationFailedReason.InUse, again.FailureReason);

            // 99 was never returned by this session, so it is refused as BadArgument.
            var badHandle = controller.CreateListenActivity(new[] { 99 }, "id");
            Assert.Equal((int)CreationFailedReason.BadArgument, badHandle.FailureReason);
            var inventory = controller.CreateAppInventoryActivity(controller.GetThisMachine().Handle, AppInventoryAmount.Set);
            Assert.NotEqual(0, inventory.Handle);
            Assert.Equal((int)CreationFailedReason.InUse,
                controller.CreateAppInventoryActivity(controller.GetThisMachine().Handle, AppInventoryAmount.Set).FailureReason);
            Assert.False(controller.GetSslInfo(network).IsSecure);
        }
    }
}
