/*
 * Runs the unified WCF service inside a Windows service process. Main sets the working directory
 * to the assembly's folder and hands an instance to the service control manager. OnStart sets up
 * file logging under app data, builds the UnifiedWcfService with that trace source and keeps the
 * host it creates. OnStop notifies the manager before closing the host. OnLoaderUninstalled stops
 * the service from a pool thread after one second.
 */
namespace Elretra.PcmoverUnified.Hosts.Service
{
    using Elretra.PcmoverUnified.WcfService;
    using Elretra.Tools.Helpers;

    using System;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading.Tasks;

    /// <summary>
    /// Windows service hosting the unified service's WCF endpoint; OnStart and OnStop are guarded by
    /// whether _host is set, so repeated calls do nothing.
    /// </summary>
    internal class PcmoverUnifiedWindowsService : ServiceBase
    {
        
        private System.ServiceModel.ServiceHost _host;
        private UnifiedWcfService _manager;

        public static void Main(string[] args)
        {
            // update current directory (windows service)
            Environment.CurrentDirectory =
                Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Run(new PcmoverUnifiedWindowsService(args));
        }

        /// <summary>
        /// This is read only in OnStart, so set it before the service starts; it tells the trace
        /// source which setting switches logging on.
        /// </summary>
        public string EnabledSettingName { get; set; } = "LoggingEnabled";

        public PcmoverUnifiedWindowsService(string[] args)
        {
            // This uses the installer's name, so the runtime name matches the registered one; args
            // is not read.
            ServiceName = ProjectInstaller.ServiceName;
        }
        
        protected override void OnStart(string[] args)
        {
            if (_host == null)
            {
                var traceSource = new LlTraceSource("PcmoverUnifiedService")
                {
                    EnabledSettingName = EnabledSettingName
                };
                traceSource.InitLoggingFromAppData(@"Elretra\PCmover\PcmoverUnifiedService.log");
                _manager = new UnifiedWcfService(traceSource);
                _host = _manager.CreateServiceHost();
            }
        }

        protected override void OnStop()
        {
            if (_host != null)
            {
                _manager.OnStop();
                _host.Close();
                _host = null;
            }
        }

        public void OnServiceStarted()
        {
        }

        public void OnServiceStopped()
        {
        }

        public void OnLoaderUninstalled()
        {
            Task.Run(async () => {
                await Task.Delay(1000);
                // ServiceBase.Stop calls OnStop again, and since _host is already null, that
                // second call does nothing.
                this.OnStop();
                this.Stop();
            });
            
        }
    }
}
