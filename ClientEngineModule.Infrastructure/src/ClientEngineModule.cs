using PCmover.Infrastructure;
using Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace ClientEngineModule.Infrastructure
{
    /// <summary>
    /// A client engine module: the console's container gets it as TModule, and each wizard's
    /// container gets its engine.
    /// </summary>
    public abstract class ClientEngineModule<TModule, TEngine> : IModule, IClientEngineLiveModule
        where TModule : class, IClientEngineLiveModule where TEngine : IPCmoverEngine
    {
        private readonly IUnityContainer _container;

        protected ClientEngineModule(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize() => _container.RegisterInstance(this as TModule, new ContainerControlledLifetimeManager());

        public bool DeferredInitialize(IUnityContainer container) => true;

        public void RegisterPcmoverEngine(IUnityContainer container) =>
            container.RegisterType<IPCmoverEngine, TEngine>(new ContainerControlledLifetimeManager());
    }
}
