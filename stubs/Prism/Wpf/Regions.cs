// Stand-in for Prism (Prism.Regions), written from its callers: named regions in a shell's
// controls that views are registered with, added to and activated in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        IRegionManager RegionManager { get; set; }

        ObservableCollection<object> Views { get; }

        object ActiveView { get; }

        IRegionManager Add(object view);

        void Remove(object view);

        void Activate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    /// <summary>
    /// A behavior that is given the control its region lives in.
    /// </summary>
    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        bool ContainsKey(string behaviorKey);

        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>
    /// The behaviors every region gets when its control loads, by key.
    /// </summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly Dictionary<string, Type> _behaviors = new Dictionary<string, Type>();

        /// <summary>
        /// The factory regions take their behaviors from.
        /// </summary>
        public static RegionBehaviorFactory Default { get; } = new RegionBehaviorFactory
        {
            { RegionManagerRegistrationBehavior.BehaviorKey, typeof(RegionManagerRegistrationBehavior) }
        };

        public void Add(string behaviorKey, Type behaviorType) => _behaviors.Add(behaviorKey, behaviorType);

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!ContainsKey(behaviorKey))
                Add(behaviorKey, behaviorType);
        }

        public bool ContainsKey(string behaviorKey) => _behaviors.ContainsKey(behaviorKey);

        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)Activator.CreateInstance(_behaviors[key]);

        public IEnumerator<string> GetEnumerator() => _behaviors.Keys.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Adds a region to the region manager of the nearest element above its control that has one.
    /// </summary>
    public class RegionManagerRegistrationBehavior : IHostAwareRegionBehavior
    {
        public const string BehaviorKey = "RegionManagerRegistration";

        public IRegion Region { get; set; }

        public DependencyObject HostControl { get; set; }

        public void Attach()
        {
            if (Region.RegionManager == null)
                RegionManager.FindRegionManager(HostControl)?.Regions.Add(Region);
        }
    }

    public class Region : IRegion
    {
        private object _activeView;

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IRegionManager RegionManager { get; set; }

        public ObservableCollection<object> Views { get; } = new ObservableCollection<object>();

        public object ActiveView
        {
            get => _activeView;
            private set
            {
                _activeView = value;
                ActiveViewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ActiveViewChanged;

        public IRegionManager Add(object view)
        {
            if (!Views.Contains(view))
                Views.Add(view);
            if (ActiveView == null)
                ActiveView = view;
            return RegionManager;
        }

        public void Remove(object view)
        {
            Views.Remove(view);
            if (ActiveView == view)
                ActiveView = Views.FirstOrDefault();
        }

        public void Activate(object view)
        {
            if (Views.Contains(view))
                ActiveView = view;
        }
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly List<IRegion> _regions = new List<IRegion>();
        private readonly RegionManager _owner;

        public RegionCollection(RegionManager owner)
        {
            _owner = owner;
        }

        public IRegion this[string regionName] =>
            _regions.FirstOrDefault(r => r.Name == regionName) ?? throw new KeyNotFoundException("No region named " + regionName);

        /// <summary>
        /// The region belongs to this manager from now on, and gets the views registered for it.
        /// </summary>
        public void Add(IRegion region)
        {
            _regions.Add(region);
            region.RegionManager = _owner;
            foreach (var view in _owner.RegisteredViews(region.Name))
                region.Add(view());
        }

        public IEnumerator<IRegion> GetEnumerator() => _regions.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The regions of a shell. A control becomes a region by its attached RegionName: a
    /// ContentControl shows the active view, an ItemsControl all of them (a Selector selects the
    /// active one). When the control loads, the region gets the factory's behaviors, which add it
    /// to the region manager attached to the nearest element above it.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, List<Func<object>>> GlobalViews = new Dictionary<string, List<Func<object>>>();
        private static readonly List<RegionManager> Managers = new List<RegionManager>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        public RegionManager()
        {
            Regions = new RegionCollection(this);
            lock (Managers)
                Managers.Add(this);
        }

        public IRegionCollection Regions { get; }

        /// <summary>
        /// The behaviors of the regions whose nearest region manager this is; null for the default.
        /// </summary>
        public IRegionBehaviorFactory Behaviors { get; set; }

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject element) => (IRegionManager)element.GetValue(RegionManagerProperty);

        /// <summary>
        /// The views registered here for regions of that name; by default those of every manager.
        /// </summary>
        protected virtual Dictionary<string, List<Func<object>>> ViewRegistry => GlobalViews;

        internal IEnumerable<Func<object>> RegisteredViews(string regionName)
        {
            lock (ViewRegistry)
                return ViewRegistry.TryGetValue(regionName, out var views) ? views.ToList() : new List<Func<object>>();
        }

        /// <summary>
        /// The view is made for each region of that name, now and when one is added.
        /// </summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            lock (ViewRegistry)
            {
                if (!ViewRegistry.TryGetValue(regionName, out var views))
                    ViewRegistry[regionName] = views = new List<Func<object>>();
                views.Add(getContentDelegate);
            }

            List<RegionManager> managers;
            lock (Managers)
                managers = Managers.Where(m => m.ViewRegistry == ViewRegistry).ToList();
            foreach (var region in managers.SelectMany(m => m.Regions).Where(r => r.Name == regionName))
                region.Add(getContentDelegate());
            return this;
        }

        /// <summary>
        /// The region manager attached to the element or the nearest one above it.
        /// </summary>
        public static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (var e = element; e != null; e = LogicalTreeHelper.GetParent(e) ?? (e is Visual ? VisualTreeHelper.GetParent(e) : null))
            {
                var manager = GetRegionManager(e);
                if (manager != null)
                    return manager;
            }

            return null;
        }

        private static void OnRegionNameChanged(DependencyObject control, DependencyPropertyChangedEventArgs e)
        {
            if (!(control is FrameworkElement element) || e.NewValue == null)
                return;
            var region = new Region((string)e.NewValue);
            Adapt(element, region);
            element.Loaded += (s, a) =>
            {
                var behaviors = (FindRegionManager(element) as RegionManager)?.Behaviors ?? RegionBehaviorFactory.Default;
                foreach (var key in behaviors)
                {
                    var behavior = behaviors.CreateFromKey(key);
                    behavior.Region = region;
                    if (behavior is IHostAwareRegionBehavior hostAware)
                        hostAware.HostControl = element;
                    behavior.Attach();
                }
            };
        }

        private static void Adapt(FrameworkElement element, Region region)
        {
            switch (element)
            {
                case ContentControl content:
                    region.ActiveViewChanged += (s, a) => content.Content = region.ActiveView;
                    break;
                case ItemsControl items:
                    items.ItemsSource = region.Views;
                    if (items is System.Windows.Controls.Primitives.Selector selector)
                        region.ActiveViewChanged += (s, a) => selector.SelectedItem = region.ActiveView;
                    break;
            }
        }
    }
}
