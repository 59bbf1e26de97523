using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Unity;
using Unity.Lifetime;

namespace WizardModule
{
    /// <summary>
    /// What a hosted wizard is started with: its engine's address, its policy and authorization,
    /// its computers and where its log and report go.
    /// </summary>
    public class WizardParameters : IEngineParameters
    {
        public bool CompactUI { get; set; }

        public EndpointAddress PcmoverServiceAddress { get; set; }

        public IConnectToService ConnectToService { get; set; }

        public bool DisableRecord { get; set; }

        /// <summary>
        /// The policy is new to the engine: it is sent before the engine initializes.
        /// </summary>
        public bool Newpol { get; set; }

        public PolicyInfo PolicyInfo { get; set; }

        public AuthorizationRequestData AuthInfo { get; set; }

        /// <summary>
        /// The environment of the engine's computer; null where it is not known.
        /// </summary>
        public EnvLookup ServiceEnvironment { get; set; }

        public string ConnectionId { get; set; }

        public bool? SingleMachineMode { get; set; }

        public string Source { get; set; }

        public string SourceAddress { get; set; }

        public string SourceCertificate { get; set; }

        public string DestAddress { get; set; }

        public string LogFolder { get; set; }

        public string ReportFolder { get; set; }
    }

    /// <summary>
    /// The wizard's module: it gives the wizard's container the policy that the transfer runs by.
    /// </summary>
    public class WizardModuleModule : IPcmoverModule
    {
        /// <summary>
        /// False when the policy that the parameters name cannot be had.
        /// </summary>
        public bool DeferredInitialize(IUnityContainer container)
        {
            var policyInfo = container.Resolve<WizardParameters>().PolicyInfo;
            var policy = policyInfo?.Policy ?? DefaultPolicy.Load(policyInfo?.PolicyPath);
            if (policy == null)
                return false;
            container.RegisterInstance(policy, new ContainerControlledLifetimeManager());
            container.RegisterType<IClientEngineCallback, ReportWriter>(new ContainerControlledLifetimeManager());
            return true;
        }
    }

    /// <summary>
    /// Saves the wizard's reports in its report folder, where the console shows them.
    /// </summary>
    public class ReportWriter : IClientEngineCallback
    {
        private readonly IUnityContainer _container;

        public ReportWriter(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The applications that the engine's application list holds now, as XML.
        /// </summary>
        public void SaveApplicationsReport(string reportName)
        {
            var applications = _container.Resolve<IPCmoverEngine>().ApplicationList.Select(a => a.Data).ToList();
            var path = Path.Combine(_container.Resolve<WizardParameters>().ReportFolder, reportName + ".xml");
            using (var file = File.Create(path))
                new DataContractSerializer(typeof(List<ApplicationData>)).WriteObject(file, applications);
        }
    }
}
