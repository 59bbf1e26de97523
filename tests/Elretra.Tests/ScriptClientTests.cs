using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.Pcmover.ScriptApi;
using Elretra.Pcmover.ScriptApi.Loader;
using Elretra.Pcmover.ScriptApi.Pcmover;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.PcmoverUnified.Contracts;
using Elretra.Service.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using PCmover.Infrastructure;
using ScriptApi.Unified;
using Xunit;

namespace Elretra.Tests
{
    public class ScriptClientTests
    {
        /// <summary>
        /// Ignores every service notification: the load manager needs an IServiceNotify, but these
        /// tests check nothing it reports.
        /// </summary>
        private class Notify : IServiceNotify
        {
            public void OnServiceStarted() { }
            public void OnServiceStopped() { }
            public void OnLoaderUninstalled() { }
        }

        private static readonly LlTraceSource Ts = new LlTraceSource("test");

        /// <summary>
        /// An EMA address of this machine, as logged on to the EMA server.
        /// </summary>
        internal static Uri EmaAddress(string path)
        {
            // Sets the EMA credentials process-wide, so every test that calls this shares one
            // server and one account.
            EMAdata.server = "https://ema.example";
            EMAdata.username = "user";
            EMAdata.password = "password";
            EMAdata.SetEMASettings();
            // Initialization is skipped once it has been done, but authentication runs again on
            // every call.
            if (!EMAdata.IsInitialized)
                EMAdata.InitializeEma().Wait();
            EMAdata.emapi.AuthenticateAsync(EMAdata.username, EMAdata.password).Wait();
            return new Uri($"ema://{Environment.MachineName}/{path}");
        }

        [Fact]
        public void LoaderScriptClientAnswersAsTheLoaderService()
        {
            // The loader host is created first so that the script client has a loader service to
            // reach on this machine.
            var host = new PcmoverLoadManager(new Notify()) { PcmoverPath = Environment.CurrentDirectory }.CreateServiceHost();
            try
            {
                var client = new LoaderScriptClient(EmaAddress("pcmoverloaderservice/none/none/v2.0056/load"), Ts);
                client.Open();
                var endpoint = new PcmoverLoaderServiceEndpoint(new ServiceBindingFactories_Framework());
                endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
                // A direct WCF client to the same loader gives the reference answers that the
                // script client must match field by field.
                var wcf = new PcmoverLoaderClient<IPcmoverLoaderService>(endpoint.Binding, endpoint.EndpointAddress);

                var byScript = client.GetLoaderInfo(LoaderInfoFlags.PcmoverPath);
                var byWcf = wcf.GetLoaderInfo(LoaderInfoFlags.PcmoverPath);
                Assert.Equal(byWcf.MachineName, byScript.MachineName);
                Assert.Equal(byWcf.State, byScript.State);
                Assert.Equal(byWcf.PcmoverPath, byScript.PcmoverPath);
                Assert.Equal(byWcf.WindowsVersion, byScript.WindowsVersion);
                // With nothing loaded, Unload reports InvalidState and uninstalling is refused.
                Assert.Equal(LoadResult.InvalidState, client.Unload());
                Assert.False(client.UninstallLoader());
                wcf.Close();

                host.Close();
                // Set to null so the finally block does not close the host a second time.
                host = null;
                // The loader is gone, so the script fails on the target and the client says so.
                Assert.Throws<CommunicationException>(() => client.GetLoaderInfo(LoaderInfoFlags.Base));
                client.Close();
            }
            finally
            {
                host?.Close();
            }
        }

        [Fact]
        public void UnifiedScriptClientOpensAndReadsTheContracts()
        {
            var client = new UnifiedScriptClient(EmaAddress("pcmoverunified/none/none/v2.0056/unified"),
                new PcmoverUnifiedCallback(new UnifiedTests.TopCallback(), null, null, null, null), Ts);
            client.Open();
            client.ConfigureMonitorCallbacksUnified(CallbackState.Enable);
            Assert.Equal(AvailablePcmoverContracts.None, client.GetAvailableContracts());
            client.Close();
        }

        [Fact]
        public void PcmoverScriptClientDrivesTheEngineAndHearsItsEvents()
        {
            // The engine process is disposed at the end of the using block, even when an assertion
            // fails.
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            {
                var events = new EngineCallback();
                var client = new PcmoverControlScriptClient(EmaAddress("pcmoverservice/none/none/v2.0056/control"), null, events, events, Ts);
                client.Open();
                Assert.True(client.BecomeController(CallbackState.All));
                Assert.True(client.SetPolicy("<Policy/>", 9, true, true));
                // The policy is read as a page: with "<Policy/>", six characters from index 1 give
                // "Policy".
                Assert.Equal("Policy", client.GetPolicy(new RequestedPage { StartIndex = 1, MaxCount = 6 }));
                // InitPcmoverApp returns while the engine is still Initializing, and Ready only
                // arrives later as a status event, hence the wait.
                Assert.Equal(PcmoverState.Initializing, client.InitPcmoverApp(new InitPcmoverData { Edition = PcmoverEdition.Enterprise }));
                events.WaitFor<PcmoverStatusInfo>(s => s.State == PcmoverState.Ready);
                Assert.Equal(PcmoverEdition.Enterprise, client.GetInitPcmoverData().Edition);
                Assert.Single(client.GetAllMachineData());
                Assert.Equal(Environment.MachineName, client.GetThisMachine().FriendlyName);
                // The mock engine has no SSL of its own; the failure on the target reaches the caller.
                Assert.Throws<CommunicationException>(() => client.GetLocalSslInfo());
                client.Close();
            }
        }

        [Fact]
        public void ScriptResultsAndEventLinesAreRead()
        {
            Assert.Equal(LoadResult.InvalidState, ScriptClientBase.ScriptResultToEnum<LoadResult>("BadState"));
            // Leading and trailing spaces are accepted, and a number maps to the enum member with
            // that value.
            Assert.Equal(LoadResult.Timeout, ScriptClientBase.ScriptResultToEnum<LoadResult>(" 3 "));
            Assert.True(ScriptClientBase.ScriptResultToBool("1"));
            Assert.False(ScriptClientBase.ScriptResultToBool("0"));
            Assert.True(ScriptClientBase.ScriptResultToBool("True"));
            // Only these spellings are read as booleans; any other text throws FormatException.
            Assert.Throws<FormatException>(() => ScriptClientBase.ScriptResultToBool("maybe"));

            // The timestamp contains colons itself, so the name starts after "<timestamp>: " and
            // ends at the next colon. Everything after that colon, including further colons and
            // commas, is the data ("key,a:b").
            Assert.True(ScriptClientBase.TryParseEventLine("2000-01-02T03:04:05: PublicPropertyChanged:key,a:b", out var name, out var data));
            Assert.Equal("PublicPropertyChanged", name);
            Assert.Equal("key,a:b", data);
            Assert.True(ScriptClientBase.TryParseEventLine("2000-01-02T03:04:05: TimeToReboot", out name, out data));
            Assert.Equal("TimeToReboot", name);
            // A line with no data part yields an empty string, not null.
            Assert.Equal(string.Empty, data);
            // A line without the timestamp prefix is rejected.
            Assert.False(ScriptClientBase.TryParseEventLine("garbage", out name, out data));
        }
    }
}
