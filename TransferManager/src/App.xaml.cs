using System.Windows;

namespace TransferManager
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Runs after the base startup; Run builds the container, modules and main window.
            new Bootstrapper().Run();
        }
    }
}
