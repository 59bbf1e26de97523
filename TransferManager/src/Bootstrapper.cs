using System.Windows;
using ClientEngineModule.Scr;
using ClientEngineModule.Wcf;
using Elretra.Tools.Helpers;
using Prism.Unity;
using TransferManager.Computers;
using TransferManager.ConfigureTransfer;
using TransferManager.ControlTransfer;
using TransferManager.Infrastructure;
using TransferManager.MockServices;
using TransferManager.PcmMonitors;
using TransferManager.Script;
using TransferManager.Services;
using TransferManager.Vpro;
using Unity;

namespace TransferManager
{
    /// <summary>
    /// Makes the console's container, its main window with its regions, and its modules.
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        protected override void ConfigureContainer()
        {
            // Logging is set up and registered first, so anything resolved later, modules
            // included, can get this trace source from the container.
            var ts = new LlTraceSource("TransferManager");
            ts.InitLoggingFromAppData(@"Elretra\TransferManager\TransferManager.log");
            Container.RegisterInstance(ts);
            Container.RegisterInstance<ITransferManagerConfiguration>(new TransferManagerConfiguration());
            // The base call registers Prism's default services after these instances.
            base.ConfigureContainer();
        }

        protected override void ConfigureModuleCatalog()
        {
            ModuleCatalog
                .AddModule(typeof(ClientEngineWcfModule))
                .AddModule(typeof(ClientEngineScrModule))
                .AddModule(typeof(ServicesModule))
                .AddModule(typeof(MockServicesModule))
                .AddModule(typeof(PcmMonitorsModule))
                .AddModule(typeof(ComputersModule))
                .AddModule(typeof(ControlTransferModule))
                .AddModule(typeof(ConfigureTransferModule))
                .AddModule(typeof(ScriptModule))
                .AddModule(typeof(VproModule));
        }

        protected override DependencyObject CreateShell() => Container.Resolve<MainWindow>();

        protected override void InitializeShell()
        {
            // Shell holds what CreateShell returned, a MainWindow, so this cast holds; it becomes
            // the application's main window before it is shown.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }
    }
}
