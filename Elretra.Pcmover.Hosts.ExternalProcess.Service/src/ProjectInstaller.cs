/*
 * Registers the service to run as LocalSystem and start automatically, after the DNS client and
 * server services.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private readonly ServiceProcessInstaller process;
		private readonly ServiceInstaller service;

		public ProjectInstaller()
		{
			process = new ServiceProcessInstaller
			{
				Account = ServiceAccount.LocalSystem
			};
			
		    var dependencies = new[]
		    {
		        "Dnscache",
                "LanmanServer"
            };
            
			service = new ServiceInstaller
			{
				ServiceName = ServiceName, 
				StartType = ServiceStartMode.Automatic,
				ServicesDependedOn = dependencies
			};
			Installers.Add(process);
			Installers.Add(service);
		}

		/// <summary>
		/// The service's constructor reads this same value, so the installed name and the running
		/// name match.
		/// </summary>
		public static string ServiceName = "PcmoverService";
	}
}
