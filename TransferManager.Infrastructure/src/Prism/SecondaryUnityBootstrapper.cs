using System.Collections.Generic;
using System.Diagnostics;
using Elretra.Tools.Helpers;
using Prism.Logging;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Unity.Lifetime;

namespace TransferManager.Infrastructure.Prism
{
    /// <summary>
    /// A bootstrapper for a shell that another application's region hosts: its container has its
    /// own region behaviors, which only the regions of its shell get.
    /// </summary>
    public abstract class SecondaryUnityBootstrapper : UnityBootstrapper
    {
        protected override void ConfigureContainer()
        {
            Container.RegisterInstance<IRegionBehaviorFactory>(new RegionBehaviorFactory(), new ContainerControlledLifetimeManager());
            base.ConfigureContainer();
        }

        protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            var behaviors = base.ConfigureDefaultRegionBehaviors();
            if (Container.Resolve<IRegionManager>() is RegionManager regionManager)
                regionManager.Behaviors = behaviors;
            return behaviors;
        }
    }

    /// <summary>
    /// The region manager of a secondary shell: the views registered with it go to its own regions
    /// only.
    /// </summary>
    public class LlRegionManager : RegionManager
    {
        private readonly Dictionary<string, List<System.Func<object>>> _views = new Dictionary<string, List<System.Func<object>>>();

        public LlRegionManager(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; }

        protected override Dictionary<string, List<System.Func<object>>> ViewRegistry => _views;
    }

    /// <summary>
    /// The container of each secondary shell's region manager.
    /// </summary>
    public class RegionManagerToContainerMap
    {
        private readonly Dictionary<IRegionManager, IUnityContainer> _map = new Dictionary<IRegionManager, IUnityContainer>();

        public static RegionManagerToContainerMap Current { get; } = new RegionManagerToContainerMap();

        public void Add(IRegionManager regionManager, IUnityContainer container)
        {
            lock (_map)
                _map[regionManager] = container;
        }

        public void Remove(IRegionManager regionManager)
        {
            lock (_map)
                _map.Remove(regionManager);
        }

        public IUnityContainer Find(IRegionManager regionManager)
        {
            lock (_map)
                return regionManager != null && _map.TryGetValue(regionManager, out var container) ? container : null;
        }
    }

    /// <summary>
    /// Adds a secondary shell's region to the shell's region manager, and gives it the views that
    /// the shell's container has under the region's name.
    /// </summary>
    public class CustomRegionManagerRegistrationBehavior : IHostAwareRegionBehavior
    {
        public const string BehaviorKey = "CustomRegionManagerRegistration";

        public IRegion Region { get; set; }

        public System.Windows.DependencyObject HostControl { get; set; }

        public void Attach()
        {
            var regionManager = RegionManager.FindRegionManager(HostControl);
            var container = RegionManagerToContainerMap.Current.Find(regionManager);
            if (container == null || Region.RegionManager != null)
                return;
            regionManager.Regions.Add(Region);
            if (container.IsRegistered<object>(Region.Name))
                Region.Add(container.Resolve<object>(Region.Name));
        }
    }

    /// <summary>
    /// Prism's log in a trace source.
    /// </summary>
    public class PrismLogger : ILoggerFacade
    {
        private readonly LlTraceSource _ts;

        public PrismLogger(LlTraceSource ts)
        {
            _ts = ts;
        }

        public void Log(string message, Category category, Priority priority)
        {
            var type = category == Category.Exception ? TraceEventType.Error
                : category == Category.Warn ? TraceEventType.Warning
                : category == Category.Debug ? TraceEventType.Verbose : TraceEventType.Information;
            _ts.TraceEvent(type, 0, message);
        }
    }
}
