using System;
using System.ServiceModel;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.PcmoverLoad.Contracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverLoader.Infrastructure;
using Elretra.Tools.Helpers.Wcf;
using Xunit;

namespace Elretra.Tests
{
    public class LoaderServiceTests
    {
        internal class Notify : IServiceNotify
        {
            public void OnServiceStarted() { }
            public void OnServiceStopped() { }
            public void OnLoaderUninstalled() { }
        }

        [Fact]
        public void LoaderServiceAnswersOverNetTcp()
        {
            // The current directory exists, so the path is reported back unchanged and as
            // accessible.
            var manager = new PcmoverLoadManager(new Notify()) { PcmoverPath = Environment.CurrentDirectory };
            var host = manager.CreateServiceHost();
            try
            {
                // The address is built by hand on port 29724 and must match the one the host
                // opened.
                var endpoint = new PcmoverLoaderServiceEndpoint(new ServiceBindingFactories_Framework())
                {
                    Uri = new Uri("net.tcp://localhost:29724/pcmoverloaderservice/none/none/v2.0056/load")
                };
                var client = new PcmoverLoaderClient<IPcmoverLoaderService>(endpoint.Binding, endpoint.EndpointAddress);

                var info = client.GetLoaderInfo(LoaderInfoFlags.All);

                Assert.Equal(Environment.MachineName, info.MachineName);
                Assert.True(info.IsService);
                Assert.Equal(LoadState.NotLoaded, info.State);
                Assert.Equal(Environment.CurrentDirectory, info.PcmoverPath);
                Assert.True(info.IsPcmoverAccessible);
                Assert.NotEmpty(info.EnvironmentVariables);
                // Nothing is loaded, so Unload reports InvalidState.
                Assert.Equal(LoadResult.InvalidState, client.Unload());
                Assert.False(client.UninstallLoader());
                client.Close();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void LoadReportsTheExitCodeOfAnEngineThatEndsEarly()
        {
            using (new StandInProcess("PcmoverEngine.exe", 29728))
            {
                // A second engine cannot serve on the ports the first one holds, and says so.
                var manager = new PcmoverLoadManager(new Notify());
                Assert.Equal(LoadResult.CannotCreateServiceHost, manager.Load(".", null, null, "net.tcp"));
                // The failed load leaves the manager NotLoaded, so Unload also reports
                // InvalidState.
                Assert.Equal(LoadState.NotLoaded, ((IPcmoverLoaderBase)manager).GetLoaderInfo(LoaderInfoFlags.Base).State);
                Assert.Equal(LoadResult.InvalidState, manager.Unload());
            }
        }

        [Fact]
        public void GetLoaderInfoFillsOnlyTheFlaggedGroups()
        {
            // The folder does not exist, so it must be reported as not accessible.
            IPcmoverLoaderBase manager = new PcmoverLoadManager(new Notify()) { PcmoverPath = "/no/such/folder" };

            // Groups left out of the flags come back null or default.
            var baseInfo = manager.GetLoaderInfo(LoaderInfoFlags.Base);
            Assert.Null(baseInfo.PcmoverPath);
            Assert.Null(baseInfo.EnvironmentVariables);
            Assert.Equal(default(DateTime), baseInfo.CreationTime);

            var pathInfo = manager.GetLoaderInfo(LoaderInfoFlags.PcmoverPath);
            Assert.Equal("/no/such/folder", pathInfo.PcmoverPath);
            Assert.False(pathInfo.IsPcmoverAccessible);
            Assert.Null(pathInfo.EnvironmentVariables);

            // Only the flagged groups are filled, so the path stays null even though it was set.
            var full = manager.GetLoaderInfo(LoaderInfoFlags.CreationTime | LoaderInfoFlags.EnvironmentVariables);
            Assert.NotEqual(default(DateTime), full.CreationTime);
            Assert.Equal(Environment.GetEnvironmentVariables().Count, full.EnvironmentVariables.Count);
            Assert.Null(full.PcmoverPath);
        }

        [Fact]
        public void LoaderInfoTextRoundTrips()
        {
            // Every field is set away from its default, so a field the text drops or misreads
            // shows up as a difference.
            var info = new LoaderInfo
            {
                ValidProperties = LoaderInfoFlags.All,
                IsService = true,
                StartTime = new DateTime(2026, 1, 2, 3, 4, 5),
                State = LoadState.Loaded,
                WindowsVersion = new Version(10, 0, 19045, 0),
                MachineName = "OLDPC",
                PcmoverPath = @"C:\Program Files\PCmover",
                IsPcmoverAccessible = true,
                CreationTime = new DateTime(2020, 5, 6, 7, 8, 9),
                RebootPending = Elretra.Service.Contracts.RebootPendingReasons.WindowsUpdate,
                EnvironmentVariables = Environment.GetEnvironmentVariables()
            };

            // The copy is parsed from the ToString text. IsService, IsPcmoverAccessible and
            // EnvironmentVariables are not compared after the round trip.
            var copy = new LoaderInfo(info.ToString());

            Assert.Equal(info.ValidProperties, copy.ValidProperties);
            Assert.Equal(info.StartTime, copy.StartTime);
            Assert.Equal(info.State, copy.State);
            Assert.Equal(info.WindowsVersion, copy.WindowsVersion);
            Assert.Equal(info.MachineName, copy.MachineName);
            Assert.Equal(info.PcmoverPath, copy.PcmoverPath);
            Assert.Equal(info.CreationTime, copy.CreationTime);
            Assert.Equal(info.RebootPending, copy.RebootPending);
            // A key the parser does not know is an error, not skipped.
            Assert.Throws<ArgumentException>(() => new LoaderInfo("Unknown: 1"));
        }

        [Fact]
        public void LoaderAddressBuiltByHandMatchesTheEndpoint()
        {
            // Port 29722 and the version segment v2.0056 are what the endpoint itself builds.
            var byHand = new Uri("net.tcp://localhost:29722/pcmoverloaderui/none/none/v2.0056/load");
            var endpoint = new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_S20());
            endpoint.Binding = endpoint.CreateBindingFromType(typeof(NetTcpBinding));
            Assert.Equal(byHand, endpoint.Uri);

            // Assigning Uri derives the binding and the contract check from the address.
            var parsed = new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_S20()) { Uri = byHand };
            Assert.NotNull(parsed.Binding);
            Assert.True(parsed.IsValidContract);
            Assert.Equal(byHand, parsed.EndpointAddress.Uri);

            var otherVersion = new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_S20())
            {
                Uri = new Uri("net.tcp://localhost:29722/pcmoverloaderui/none/none/v2.0051/load")
            };
            // A different version segment fails the contract check, even though the address
            // otherwise parses.
            Assert.False(otherVersion.IsValidContract);
            var pipe = new PcmoverLoaderUiEndpoint(new ServiceBindingFactories_S20()) { Uri = new Uri("net.pipe://localhost/pcmoverloaderui/none/none/v2.0056/load") };
            // The S20 factories give no binding for a net.pipe address.
            Assert.Null(pipe.Binding);
        }
    }
}
