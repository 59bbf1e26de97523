using Prism.Modularity;
using TransferManager.Infrastructure;
using TransferManager.PcmMonitors.Computers;
using Unity;
using Unity.Lifetime;

namespace TransferManager.PcmMonitors
{
    public class PcmMonitorsModule : IModule
    {
        private readonly IUnityContainer _container;

        public PcmMonitorsModule(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// One list of computers for the whole application.
        /// </summary>
        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every resolve of IPcmMonitorCollection
            // return the same instance, created on the first resolve.
            _container.RegisterType<IPcmMonitorCollection, PcmMonitorCollection>(new ContainerControlledLifetimeManager());
        }
    }
}
