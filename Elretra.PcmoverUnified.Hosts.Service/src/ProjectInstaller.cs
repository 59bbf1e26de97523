/*
 * Sets up how the service is installed: it runs as LocalSystem, starts automatically and is
 * registered under ServiceName.
 */
using System.ServiceProcess;

using System.Configuration.Install;
using System.ComponentModel;

namespace Elretra.PcmoverUnified.Hosts.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The service class also reads this as its runtime ServiceName, so changing it renames
        /// both the installed and the running service.
        /// </summary>
        public static string ServiceName = "PcmoverUnifiedService";
        private readonly ServiceProcessInstaller process;
        private readonly ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.ServiceName = ServiceName;
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(process);
            Installers.Add(service);
        }
    }
}
