/*
 * Registers PcmoverWcf as the single container-wide IPcmoverWcf, unless the configuration asks for
 * the mock, so one instance and its discovery thread are shared by every resolver.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using TransferManager.Infrastructure;

namespace TransferManager.Services
{
    public class ServicesModule : IModule
    {
        private IUnityContainer _container;
        private ITransferManagerConfiguration _config;

        public ServicesModule(IUnityContainer container, ITransferManagerConfiguration config)
        {
            _container = container;
            _config = config;
        }

        public void Initialize()
        {
            // only need to initialize if we aren't using the mock component
            if (!_config.UseMock)
            {
                _container.RegisterType<IPcmoverWcf, PcmoverWcf>(new ContainerControlledLifetimeManager());
            }
        }
    }
}
