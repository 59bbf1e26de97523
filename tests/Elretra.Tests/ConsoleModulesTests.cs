using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverLoad.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using TransferManager.ConfigureTransfer.ViewModels;
using TransferManager.ControlTransfer.ViewModels;
using TransferManager.Infrastructure;
using TransferManager.Infrastructure.UiEvents;
using TransferManager.MockServices;
using TransferManager.PcmMonitors.Computers;
using TransferManager.PcmMonitors.PcmMonitorEvents;
using TransferManager.Script.ViewModels;
using Unity;
using WizardModule;
using Xunit;

namespace Elretra.Tests
{
    public class ConsoleModulesTests
    {
        private static readonly LlTraceSource Ts = new LlTraceSource("test");

        /// <summary>
        /// The creation year and Windows version given here are what decides which monitor is the
        /// old computer.
        /// </summary>
        private static PcmMonitor Monitor(IPcmoverWcf wcf, IEventAggregator eventAggregator, string host, int year, string windows)
        {
            var address = new PcmoverEndpointAddress(PcmoverEndpointType.LoaderService, new EndpointAddress($"net.tcp://{host}/"), false);
            return new PcmMonitor(new PcmServiceModel(address), wcf, eventAggregator, Ts, false)
            {
                ThisMachineInfo = new LoaderInfo { CreationTime = new DateTime(year, 1, 1), WindowsVersion = new Version(windows) }
            };
        }

        [Fact]
        public void SelectedComputersAreOrderedOldToNewAndKeepTheDefaultPolicysDetails()
        {
            var policyPath = Path.Combine(Path.GetTempPath(), "default.pol");
            File.WriteAllText(policyPath, "<Policy><enginePolicy><Registration><Name>Ann</Name><Email>ann@example.com</Email></Registration></enginePolicy></Policy>");
            var eventAggregator = new EventAggregator();
            var wcf = new MockPcmoverWcf(eventAggregator, Ts);
            // The names follow the Windows version, not the year: older was made later, in 2015.
            var older = Monitor(wcf, eventAggregator, "older", 2015, "6.1");
            var newer = Monitor(wcf, eventAggregator, "newer", 2012, "10.0");
            var vm = new ConfigureTransferViewModel(new UnityContainer(), eventAggregator);
            var selected = eventAggregator.GetEvent<SelectedComputersChanged>();

            selected.Publish(new SelectedComputersInfo { Monitors = new[] { newer }, DefaultPolicyPath = policyPath });
            // The view model may handle the event off this thread, so the test waits instead of
            // asserting at once.
            Wait.Until(() => vm.NumComputersSelected == 1, "one selected", 10);
            // A single computer goes to NewMon, and OldMon stays null.
            Assert.Null(vm.OldMon);
            Assert.Same(newer, vm.NewMon);
            // User comes from the Registration Name in the default policy.
            Assert.Equal("Ann", vm.User);

            // The older Windows is the old computer, whichever was made first.
            selected.Publish(new SelectedComputersInfo { Monitors = new[] { newer, older }, DefaultPolicyPath = policyPath });
            Wait.Until(() => vm.NumComputersSelected == 2, "two selected", 10);
            Assert.Same(older, vm.OldMon);
            Assert.Same(newer, vm.NewMon);
            Assert.True(older.ThisMachineInfo.IsOlderThan(newer.ThisMachineInfo));
            // With equal Windows versions the creation time decides, and older, made in 2015, is
            // no longer the older one.
            newer.ThisMachineInfo.WindowsVersion = new Version("6.1");
            Assert.False(older.ThisMachineInfo.IsOlderThan(newer.ThisMachineInfo));

            // The default policy's details stay for the next selection.
            selected.Publish(new SelectedComputersInfo());
            // Either sign shows that the empty selection was handled.
            Wait.Until(() => vm.NumComputersSelected == 0 || vm.PolicyPath == null, "none selected", 10);
            Assert.Equal("Ann", vm.User);
            Assert.Equal("ann@example.com", vm.Email);
            older.Dispose();
            newer.Dispose();
        }

        [Fact]
        public void OldComputersEngineIsPreparedForTheTransfer()
        {
            var eventAggregator = new EventAggregator();
            var wcf = new MockPcmoverWcf(eventAggregator, Ts);
            // Single throws unless the mock gives exactly one monitor.
            var mon = new PcmMonitorCollection(wcf, eventAggregator, Ts).GetMonitorList().Single();
            var engine = new ClientEngine(mon, Ts) { TransferId = "transfer-1" };

            Assert.True(engine.ConnectToControlAsync().Result.IsConnected);
            // The error text becomes the failure message if initialization fails.
            Assert.True(engine.InitializePcmover(PcmoverEdition.Enterprise, new PolicyInfo { PolicyString = "<Policy/>" }, out var error), error);
            Assert.Equal(Environment.MachineName, engine.ThisMachine.FriendlyName);
            Assert.True(engine.StartInitialOldMachineActivities());

            // The activities can arrive after the call returns, so the test waits for all three.
            Wait.Until(() => mon.Activities.Count == 3, "three activities", 10);
            Assert.Equal(new[] { ActivityType.AppInventory, ActivityType.Discovery, ActivityType.Listen },
                mon.Activities.Select(a => a.Info.Type).OrderBy(t => t).ToArray());
            Assert.Equal("TransferManager", engine.ControlInterface.GetAllPublicProperties()[PublicProperties.ControllerProperty]);
            mon.Dispose();
        }

        [Fact]
        public void PolicyKeepsWhatItDoesNotReadAndTheWizardNeedsOne()
        {
            var path = Path.Combine(Path.GetTempPath(), "keep.pol");
            File.WriteAllText(path, "<Policy><enginePolicy><UserMap><DeferUser>Always</DeferUser><Other>1</Other></UserMap></enginePolicy><Extra a=\"b\" /></Policy>");
            var policy = DefaultPolicy.Load(path);
            policy.enginePolicy.UserMap.DeferUser = "Never";

            // The elements the policy does not read, Other and Extra, must come back unchanged
            // alongside the edited value.
            var text = policy.GetPolicyString();
            Assert.Contains("<DeferUser>Never</DeferUser>", text);
            Assert.Contains("<Other>1</Other>", text);
            Assert.Contains("<Extra a=\"b\" />", text);
            // A missing file gives null rather than an exception.
            Assert.Null(DefaultPolicy.Load(Path.Combine(Path.GetTempPath(), "none.pol")));

            var container = new UnityContainer();
            container.RegisterInstance(new WizardParameters { PolicyInfo = new PolicyInfo { PolicyPath = path } });
            Assert.True(new WizardModuleModule().DeferredInitialize(container));
            // The container holds the policy as read from the file, so the unsaved change to Never
            // does not show.
            Assert.Equal("Always", container.Resolve<DefaultPolicy>().enginePolicy.UserMap.DeferUser);
            var missing = new UnityContainer();
            missing.RegisterInstance(new WizardParameters { PolicyInfo = new PolicyInfo { PolicyPath = "none.pol" } });
            // A policy path that does not load makes the deferred initialization fail.
            Assert.False(new WizardModuleModule().DeferredInitialize(missing));
        }

        [Fact]
        public void ScriptCommandTypedGoesToTheComputerSetLater()
        {
            var eventAggregator = new EventAggregator();
            ScriptData sent = null;
            // Subscribed on the publisher's thread, so sent is set before Publish returns.
            eventAggregator.GetEvent<SendScriptCommand>().Subscribe(d => sent = d);
            var vm = new ScriptViewModel(new UnityContainer(), eventAggregator);

            vm.ScriptCommand = "GetVersion();";
            vm.OnSend.Execute();
            // Nothing is sent while no computer is set.
            Assert.Null(sent);

            eventAggregator.GetEvent<SetScriptData>().Publish(new ScriptData { computerID = "pc1" });
            vm.OnSend.Execute();
            // The command typed before the computer was set is kept and sent with it.
            Assert.Equal("pc1", sent.computerID);
            Assert.Equal("GetVersion();", sent.scriptCommand);
        }
    }
}
