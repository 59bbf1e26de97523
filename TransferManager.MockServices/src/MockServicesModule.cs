using Prism.Modularity;
using TransferManager.Infrastructure;
using Unity;
using Unity.Lifetime;

namespace TransferManager.MockServices
{
    public class MockServicesModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ITransferManagerConfiguration _config;

        public MockServicesModule(IUnityContainer container, ITransferManagerConfiguration config)
        {
            _container = container;
            _config = config;
        }

        /// <summary>
        /// With UseMock, the mock engine's services stand where ServicesModule leaves them out.
        /// </summary>
        public void Initialize()
        {
            // Without UseMock nothing is registered here. The lifetime manager keeps one
            // MockPcmoverWcf, and so one shared MockPcmoverService, for the whole program.
            if (_config.UseMock)
            {
                _container.RegisterType<IPcmoverWcf, MockPcmoverWcf>(new ContainerControlledLifetimeManager());
            }
        }
    }
}
