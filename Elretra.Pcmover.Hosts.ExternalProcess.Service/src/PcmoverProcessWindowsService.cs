/*
 * Runs PCmover loading as a Windows service that holds a WCF ServiceHost for as long as the
 * service runs. The host comes from a PcmoverLoadManager, which is given this service as its
 * IServiceNotify. That link lets the manager call OnLoaderUninstalled, which shuts the service
 * down. An optional first argument sets the manager's PCmover path before the host is created.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.ServiceModel;
using System.Threading.Tasks;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
	internal class PcmoverProcessWindowsService : ServiceBase, IServiceNotify
	{
		private readonly PcmoverLoadManager _pcmoverLoadManager;
		private ServiceHost _pcmoverLoaderHost;

		public static void Main(string[] args)
		{
			// Need to set this for our service so we get started in our program folder
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Run(new PcmoverProcessWindowsService(args));
		}

		public PcmoverProcessWindowsService(string[] args)
		{
			ServiceName = ProjectInstaller.ServiceName;
			_pcmoverLoadManager = new PcmoverLoadManager(this);

			if (args.Length != 0)
			{
				_pcmoverLoadManager.PcmoverPath = CodeHelper.FixPathParameter(args[0]);
			}
		}

		protected override void OnStart(string[] args)
		{
			// A path passed in the start parameters replaces the one taken from the process
			// command line in the constructor.
			if (args.Length != 0)
			{
				_pcmoverLoadManager.PcmoverPath = CodeHelper.FixPathParameter(args[0]);
			}

			_pcmoverLoaderHost = _pcmoverLoadManager.CreateServiceHost();
		}

		protected override void OnStop()
		{
			// The null-conditional call covers a stop before any start. Clearing the field makes a
			// second OnStop harmless.
			_pcmoverLoaderHost?.Close();
			_pcmoverLoaderHost = null;
		}

		public void OnServiceStarted()
		{
		}

		public void OnServiceStopped()
		{
		}

		public void OnLoaderUninstalled()
		{
			// The one-second delay runs on a background task, so the caller returns before the
			// host closes. Stop then triggers OnStop again, and that call finds the field already
			// null.
			Task.Run(
				async () =>
				{
					await Task.Delay(1000);
					OnStop();
					Stop();
				});
		}
	}
}
