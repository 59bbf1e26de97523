// Stand-in for Prism (Prism.Unity and Prism.Modularity), written from its callers: a bootstrapper
// that makes the Unity container, the shell and its regions, then initializes the modules.
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Modularity
{
    /// <summary>
    /// The modules to initialize, in order.
    /// </summary>
    public class ModuleCatalog
    {
        public List<Type> Modules { get; } = new List<Type>();

        public ModuleCatalog AddModule(Type moduleType)
        {
            Modules.Add(moduleType);
            return this;
        }
    }
}

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        protected ILoggerFacade Logger { get; private set; }

        public IUnityContainer Container { get; private set; }

        protected ModuleCatalog ModuleCatalog { get; } = new ModuleCatalog();

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Logger = CreateLogger();
            Container = CreateContainer();
            ConfigureContainer();
            ConfigureDefaultRegionBehaviors();
            ConfigureModuleCatalog();
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                InitializeShell();
            }

            InitializeModules();
        }

        protected virtual ILoggerFacade CreateLogger() => new TextLogger();

        protected virtual IUnityContainer CreateContainer() => new UnityContainer();

        /// <summary>
        /// Registers what Prism provides, where nothing is registered for it yet.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Logger);
            RegisterIfMissing<IEventAggregator>(() => new EventAggregator());
            RegisterIfMissing<IRegionBehaviorFactory>(() => RegionBehaviorFactory.Default);
            RegisterIfMissing<IRegionManager>(() => new RegionManager());
        }

        private void RegisterIfMissing<T>(Func<T> create)
        {
            if (!Container.IsRegistered<T>())
                Container.RegisterInstance(create(), new ContainerControlledLifetimeManager());
        }

        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors() => Container.Resolve<IRegionBehaviorFactory>();

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            // Modules initialize in catalog order, with no dependency sorting or on-demand
            // loading, unlike Prism's module manager.
            foreach (var moduleType in ModuleCatalog.Modules)
                ((IModule)Container.Resolve(moduleType)).Initialize();
        }
    }
}
