using System;
using System.Linq;
using System.Threading;
using ClientEngineModule.Infrastructure;
using ClientEngineModule.Scr;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.ScriptApi;
using Elretra.Pcmover.ScriptApi.Pcmover;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using Xunit;
using EngineEvents = PCmover.Infrastructure.EngineEvents;

namespace Elretra.Tests
{
    public class ClientEngineModuleTests
    {
        /// <summary>
        /// Another session takes the old computer's snapshot and makes the fill task, then leaves.
        /// </summary>
        private static int MakeFillTask()
        {
            var events = new EngineCallback();
            var controller = EngineTests.Connect(events);
            // Control must be held before the engine is initialized and activities are started.
            Assert.True(controller.BecomeController(CallbackState.All));
            controller.InitPcmoverApp(new InitPcmoverData());
            // The transfer method is only made once the engine reports Ready.
            events.WaitFor<PcmoverStatusInfo>(s => s.State == PcmoverState.Ready);
            var transferMethod = controller.CreateTransferMethod(TransferMethodType.Network);
            var snapshot = controller.CreateGetSnapshotActivity(transferMethod);
            controller.StartActivity(snapshot.Handle);
            // The int that the activity raises is passed back as the first argument of the reply,
            // with the value 1.
            controller.SendCallbackReply(events.WaitFor<int>(reply => true), 1);
            events.WaitFor<Tuple<ActivityInfo, MonitorChangeType>>(a => a.Item1.Handle == snapshot.Handle && a.Item1.State == ActivityState.Success);
            var thisMachine = controller.GetThisMachine().Handle;
            // Single throws unless the snapshot left exactly one machine other than this one.
            var old = controller.GetAllMachineData().Single(m => m.Handle != thisMachine).Handle;
            var fillTask = controller.CreateFillTask(old, thisMachine, transferMethod, "").TaskHandle;
            // Abort gives up this session's control, so the client in the test can become
            // controller afterwards.
            controller.Abort();
            return fillTask;
        }

        /// <summary>
        /// The engines of ClientEngineModule.Infrastructure carry a WPF type in their signatures and do
        /// not load under Mono, so the polling runs here over the script channel as PcmoverEngineScr joins it.
        /// </summary>
        [Fact]
        public void ScriptChannelPollingHearsTheEndOfTheChangeLists()
        {
            // Disposed at the end of the block, also when an assertion throws.
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            {
                var ts = new LlTraceSource("test");
                var uri = ScriptClientTests.EmaAddress("pcmoverservice/none/none/v2.0056/control");
                var channel = ScriptChannelBase.Create(uri, ts);
                channel.Open();
                var events = new EngineCallback();
                var client = new PcmoverControlScriptClient(channel, uri, null, events, events, ts);
                client.Open();
                var eventAggregator = new EventAggregator();
                TaskStats analyzed = null;
                // The default PublisherThread option sets analyzed on whichever thread publishes,
                // and the wait below polls it.
                eventAggregator.GetEvent<EngineEvents.AnalyzeComputerEvent>().Subscribe(stats => analyzed = stats);
                var poll = new PcmoverControlCallbackPoll(eventAggregator, channel);
                // A tick that reads text, not a number, fails; the ticks after it still come.
                channel.InvokeScript("BuildChangeListsComplete = \"pending\";");
                // This gives the poll time to read the text value and fail a few times before the
                // real work starts.
                Thread.Sleep(4000);
                // The fill task is made in another session before this client takes control.
                var fillTask = MakeFillTask();
                Assert.True(client.BecomeController(CallbackState.All));
                client.StartActivity(client.CreateBuildChangeListsActivity(fillTask).Handle);
                Wait.Until(() => analyzed != null, "the end of the change lists", 15);
                // The client is aborted before the channel it runs over is closed.
                client.Abort();
                channel.Close();
            }
        }

        [Fact]
        public void DiskCategoriesAreGroupedByNameAndOnlyDriveRootsOfOtherAreTotalled()
        {
            var manager = new DiskCategoryManager
            {
                Categories = new TransferrableCategoryDefinition[]
                {
                    new TransferrableCategoryDefinition { Name = "Personal" },
                    new TransferrableCategoryDefinition { Name = "CommonMusic" },
                    new TransferrableCategoryDefinition { Name = "My Video" },
                    new TransferrableCategoryDefinition { Name = "{35286A68-3C57-41A1-BBB1-0EAE73D76C95}" },
                    new ContainerInfo { Name = "{00000000-0000-0000-0000-000000000000}", FullPath = @"D:\" },
                    new ContainerInfo { Name = "Projects", FullPath = @"D:\Projects" }
                }
            };
            // The groups must exist before AssignGroups sorts the categories into them.
            manager.InitGroups(null);
            manager.AssignGroups();
            Assert.Equal(new[] { "Personal" }, manager.Groups[GroupType.Documents].Categories.Select(c => c.Name));
            Assert.Equal(new[] { "CommonMusic" }, manager.Groups[GroupType.Music].Categories.Select(c => c.Name));
            Assert.Equal(new[] { "My Video" }, manager.Groups[GroupType.Video].Categories.Select(c => c.Name));
            Assert.Empty(manager.Groups[GroupType.Pictures].Categories);
            Assert.Single(manager.Groups[GroupType.None].Categories);
            var other = manager.Groups[GroupType.Other];
            // Both containers go to Other, but only D:\, a drive root, is in its total.
            Assert.Equal(2, other.Categories.Count);
            Assert.Equal(@"D:\", ((ContainerInfo)other.TotalledCategories.Single()).FullPath);
            // In the other groups every category is totalled.
            Assert.Equal(manager.Groups[GroupType.Documents].Categories, manager.Groups[GroupType.Documents].TotalledCategories);
        }
    }
}
