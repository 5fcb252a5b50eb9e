// Stand-in for Prism (Prism.Wpf): Prism.Regions, the region manager, region adapters and region behaviors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);

        void Add(string regionName, object view);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager CreateRegionManager();

        IRegionManager AddToRegion(string regionName, object view);

        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);

        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, Uri source);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
    }

    /// <summary>Holds regions by name; the attached properties make a control a region.</summary>
    public class RegionManager : IRegionManager
    {
        private static readonly List<WeakReference> _pendingHosts = new List<WeakReference>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        public static readonly DependencyProperty RegionContextProperty = DependencyProperty.RegisterAttached(
            "RegionContext", typeof(object), typeof(RegionManager), new PropertyMetadata(null, OnRegionContextChanged));

        private static readonly DependencyProperty ObservableRegionProperty = DependencyProperty.RegisterAttached(
            "ObservableRegion", typeof(IRegion), typeof(RegionManager), new PropertyMetadata(null));

        private readonly RegionCollection _regions;

        public RegionManager()
        {
            _regions = new RegionCollection(this);
        }

        public IRegionCollection Regions => _regions;

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => regionTarget.GetValue(RegionNameProperty) as string;

        public static IRegionManager GetRegionManager(DependencyObject target) => target?.GetValue(RegionManagerProperty) as IRegionManager;

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static object GetRegionContext(DependencyObject target) => target.GetValue(RegionContextProperty);

        public static void SetRegionContext(DependencyObject target, object value) => target.SetValue(RegionContextProperty, value);

        /// <summary>The region a control hosts, once it is made.</summary>
        internal static IRegion GetObservableRegion(DependencyObject target) => target.GetValue(ObservableRegionProperty) as IRegion;

        private static void OnRegionContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var region = GetObservableRegion(d);
            if (region != null)
                region.Context = e.NewValue;
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d) || e.NewValue == null)
                return;
            if (!TryCreateRegion(d))
            {
                lock (_pendingHosts)
                    _pendingHosts.Add(new WeakReference(d));
                if (d is FrameworkElement element)
                {
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (s, a) =>
                    {
                        element.Loaded -= onLoaded;
                        UpdateRegions();
                    };
                    element.Loaded += onLoaded;
                }
            }
        }

        /// <summary>Makes the region of a host once the host is in a tree that has a region manager.</summary>
        private static bool TryCreateRegion(DependencyObject host)
        {
            if (GetObservableRegion(host) != null)
                return true;
            var regionManager = FindRegionManager(host);
            if (regionManager == null)
                return false;
            var mappings = ContainerLocator.Container.Resolve<RegionAdapterMappings>();
            var adapter = mappings.GetMapping(host.GetType());
            var region = adapter.Initialize(host, GetRegionName(host));
            host.SetValue(ObservableRegionProperty, region);
            var context = GetRegionContext(host);
            if (context != null)
                region.Context = context;
            regionManager.Regions.Add(region);
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject host)
        {
            var current = host;
            while (current != null)
            {
                var manager = GetRegionManager(current);
                if (manager != null)
                    return manager;
                var parent = LogicalTreeHelper.GetParent(current);
                if (parent == null && (current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                    parent = VisualTreeHelper.GetParent(current);
                if (parent == null && current is FrameworkElement element)
                    parent = element.TemplatedParent;
                current = parent;
            }
            return null;
        }

        /// <summary>Makes the regions of every host waiting for a region manager that can now find one.</summary>
        public static void UpdateRegions()
        {
            List<DependencyObject> hosts;
            lock (_pendingHosts)
            {
                hosts = _pendingHosts.Select(w => w.Target as DependencyObject).Where(h => h != null).ToList();
                _pendingHosts.Clear();
            }
            foreach (var host in hosts)
            {
                if (!TryCreateRegion(host))
                {
                    lock (_pendingHosts)
                        _pendingHosts.Add(new WeakReference(host));
                }
            }
        }

        public IRegionManager CreateRegionManager() => new RegionManager();

        public IRegionManager AddToRegion(string regionName, object view)
        {
            if (!Regions.ContainsRegionWithName(regionName))
                throw new ArgumentException($"The region manager does not hold region {regionName}.", nameof(regionName));
            Regions[regionName].Add(view);
            return this;
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            ContainerLocator.Container.Resolve<IRegionViewRegistry>().RegisterViewWithRegion(regionName, viewType);
            return this;
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            ContainerLocator.Container.Resolve<IRegionViewRegistry>().RegisterViewWithRegion(regionName, getContentDelegate);
            return this;
        }

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback) =>
            RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, Uri source) => RequestNavigate(regionName, source, null, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback) =>
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationCallback, null);

        public void RequestNavigate(string regionName, string source) =>
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null, null);

        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) =>
            RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public void RequestNavigate(string regionName, Uri target, NavigationParameters navigationParameters) =>
            RequestNavigate(regionName, target, null, navigationParameters);

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters) =>
            RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), null, navigationParameters);

        public void RequestNavigate(string regionName, Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            navigationCallback ??= _ => { };
            if (Regions.ContainsRegionWithName(regionName))
                Regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
            else
                navigationCallback(new NavigationResult(new NavigationContext(null, target, navigationParameters), false));
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly IRegionManager _regionManager;
            private readonly List<IRegion> _regions = new List<IRegion>();

            public RegionCollection(IRegionManager regionManager)
            {
                _regionManager = regionManager;
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public IRegion this[string regionName] =>
                _regions.FirstOrDefault(r => r.Name == regionName) ?? throw new KeyNotFoundException($"The region manager does not hold region {regionName}.");

            public void Add(IRegion region)
            {
                if (region.Name == null)
                    throw new InvalidOperationException("A region needs a name to join a region manager.");
                if (ContainsRegionWithName(region.Name))
                    throw new ArgumentException($"The region manager already holds region {region.Name}.");
                _regions.Add(region);
                region.RegionManager = _regionManager;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region, _regions.Count - 1));
            }

            public void Add(string regionName, object view) => this[regionName].Add(view);

            public bool Remove(string regionName)
            {
                var region = _regions.FirstOrDefault(r => r.Name == regionName);
                if (region == null)
                    return false;
                var index = _regions.IndexOf(region);
                _regions.RemoveAt(index);
                region.RegionManager = null;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region, index));
                return true;
            }

            public bool ContainsRegionWithName(string regionName) => _regions.Any(r => r.Name == regionName);

            public IEnumerator<IRegion> GetEnumerator() => _regions.ToList().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    /// <summary>Something attached to a region that adds to what the region does.</summary>
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }

        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion _region;

        public IRegion Region
        {
            get => _region;
            set
            {
                if (IsAttached)
                    throw new InvalidOperationException("The region of an attached behavior cannot change.");
                _region = value;
            }
        }

        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (_region == null)
                throw new InvalidOperationException("A behavior needs a region before it is attached.");
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);

        bool ContainsKey(string key);

        IRegionBehavior this[string key] { get; }
    }

    /// <summary>A region's behaviors by key; adding one attaches it.</summary>
    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly Dictionary<string, IRegionBehavior> _behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region)
        {
            _region = region;
        }

        public IRegionBehavior this[string key] => _behaviors[key];

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (regionBehavior == null)
                throw new ArgumentNullException(nameof(regionBehavior));
            if (_behaviors.ContainsKey(key))
                throw new ArgumentException($"The region already has a behavior with key {key}.", nameof(key));
            _behaviors.Add(key, regionBehavior);
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) => _behaviors.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The behavior types every region gets, by key.</summary>
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);

        bool ContainsKey(string behaviorKey);

        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerExtension _container;
        private readonly Dictionary<string, Type> _registeredBehaviors = new Dictionary<string, Type>();

        public RegionBehaviorFactory(IContainerExtension container)
        {
            _container = container;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
                throw new ArgumentException($"{behaviorType} is not a region behavior.", nameof(behaviorType));
            if (!_registeredBehaviors.ContainsKey(behaviorKey))
                _registeredBehaviors.Add(behaviorKey, behaviorType);
        }

        public bool ContainsKey(string behaviorKey) => _registeredBehaviors.ContainsKey(behaviorKey);

        public IRegionBehavior CreateFromKey(string key)
        {
            if (!_registeredBehaviors.TryGetValue(key, out var type))
                throw new ArgumentException($"No region behavior has key {key}.", nameof(key));
            return (IRegionBehavior)_container.Resolve(type);
        }

        public IEnumerator<string> GetEnumerator() => _registeredBehaviors.Keys.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>Makes a region for a control of type T and keeps the control showing the region's views.</summary>
    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        protected IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionName == null)
                throw new ArgumentNullException(nameof(regionName));
            var region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) =>
            Initialize(regionTarget as T ?? throw new InvalidOperationException($"{GetType().Name} adapts {typeof(T).Name} controls, not {regionTarget?.GetType().Name}."), regionName);

        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null)
                return;
            var host = regionTarget as DependencyObject;
            foreach (var key in RegionBehaviorFactory)
            {
                if (region.Behaviors.ContainsKey(key))
                    continue;
                var behavior = RegionBehaviorFactory.CreateFromKey(key);
                if (behavior is IHostAwareRegionBehavior hostAware)
                    hostAware.HostControl = host;
                region.Behaviors.Add(key, behavior);
            }
        }

        protected virtual void AttachBehaviors(IRegion region, T regionTarget)
        {
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>Shows the region's active view as a ContentControl's content.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null || BindingOperationsHasContent(regionTarget))
                throw new InvalidOperationException("A ContentControl that is a region must have no content of its own.");
            region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        private static bool BindingOperationsHasContent(ContentControl control) =>
            System.Windows.Data.BindingOperations.GetBinding(control, ContentControl.ContentProperty) != null;

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>Shows all the region's views as an ItemsControl's items.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget.ItemsSource != null)
                throw new InvalidOperationException("An ItemsControl that is a region must not have an ItemsSource.");
            foreach (var item in regionTarget.Items.Cast<object>().ToList())
                region.Add(item);
            regionTarget.Items.Clear();
            regionTarget.ItemsSource = new ObservableViews(region.Views);
        }

        protected override IRegion CreateRegion() => new AllActiveRegion();
    }

    /// <summary>Shows the region's views as a Selector's items, the active one selected.</summary>
    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, Selector regionTarget)
        {
            foreach (var item in regionTarget.Items.Cast<object>().ToList())
                region.Add(item);
            regionTarget.Items.Clear();
            regionTarget.ItemsSource = new ObservableViews(region.Views);
            region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (!region.ActiveViews.Contains(regionTarget.SelectedItem))
                    regionTarget.SelectedItem = region.ActiveViews.FirstOrDefault();
            };
            regionTarget.SelectionChanged += (s, e) =>
            {
                if (regionTarget.SelectedItem != null && region.Views.Contains(regionTarget.SelectedItem))
                    region.Activate(regionTarget.SelectedItem);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>A region's views as a list a control can bind its items to.</summary>
    internal class ObservableViews : IEnumerable, INotifyCollectionChanged
    {
        private readonly IViewsCollection _views;

        public ObservableViews(IViewsCollection views)
        {
            _views = views;
            _views.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator GetEnumerator() => _views.GetEnumerator();
    }

    /// <summary>Which adapter makes regions for which control type (a base type's adapter serves derived types).</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (_mappings.ContainsKey(controlType))
                throw new InvalidOperationException($"An adapter is already mapped to {controlType.Name}.");
            _mappings.Add(controlType, adapter);
        }

        public void RegisterMapping<TControl, TAdapter>() where TAdapter : IRegionAdapter =>
            RegisterMapping(typeof(TControl), ContainerLocator.Container.Resolve<TAdapter>());

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out var adapter))
                    return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is mapped to {controlType.Name}.");
        }
    }
}

namespace Prism.Regions.Behaviors
{
    /// <summary>A region behavior that needs the control hosting the region.</summary>
    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    /// <summary>Fills a region with the views registered for its name, now and when more are registered.</summary>
    public class AutoPopulateRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        private readonly IRegionViewRegistry _regionViewRegistry;

        public AutoPopulateRegionBehavior(IRegionViewRegistry regionViewRegistry)
        {
            _regionViewRegistry = regionViewRegistry;
        }

        protected override void OnAttach()
        {
            if (string.IsNullOrEmpty(Region.Name))
                return;
            foreach (var view in _regionViewRegistry.GetContents(Region.Name))
                AddViewIntoRegion(view);
            _regionViewRegistry.ContentRegistered += (s, e) =>
            {
                if (e.RegionName == Region.Name)
                    AddViewIntoRegion(e.GetView());
            };
        }

        protected virtual void AddViewIntoRegion(object viewToAdd)
        {
            if (!Region.Views.Contains(viewToAdd))
                Region.Add(viewToAdd);
        }
    }

    /// <summary>Keeps IActiveAware views and view models told whether they are active.</summary>
    public class RegionActiveAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ActiveAware";

        protected override void OnAttach() =>
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    SetActive(e.NewItems, true);
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                    SetActive(e.OldItems, false);
            };

        private static void SetActive(IList views, bool isActive)
        {
            foreach (var view in views)
                MvvmHelpers.ViewAndViewModelAction<IActiveAware>(view, a => a.IsActive = isActive);
        }
    }

    /// <summary>Removes a view from its region when it stops being active, unless it asks to be kept.</summary>
    public class RegionMemberLifetimeBehavior : RegionBehavior
    {
        public const string BehaviorKey = "RegionMemberLifetimeBehavior";

        protected override void OnAttach() =>
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Remove)
                    return;
                foreach (var view in e.OldItems)
                {
                    if (!KeepAlive(view) && Region.Views.Contains(view))
                        Region.Remove(view);
                }
            };

        private static bool KeepAlive(object view)
        {
            return MvvmHelpers.GetImplementerFromViewOrViewModel<IRegionMemberLifetime>(view)?.KeepAlive ?? true;
        }
    }

    /// <summary>Passes the region's context to its views as their RegionContext.</summary>
    public class BindRegionContextToDependencyObjectBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ContextToDependencyObject";

        protected override void OnAttach()
        {
            Region.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IRegion.Context))
                {
                    foreach (var view in Region.Views)
                        SetContext(view);
                }
            };
            Region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var view in e.NewItems)
                        SetContext(view);
                }
            };
        }

        private void SetContext(object view)
        {
            if (view is DependencyObject dependencyObject)
                RegionContext.GetObservableContext(dependencyObject).Value = Region.Context;
        }
    }
}

namespace Prism.Regions
{
    /// <summary>The context a region passes to its views.</summary>
    public static class RegionContext
    {
        private static readonly DependencyProperty ObservableRegionContextProperty = DependencyProperty.RegisterAttached(
            "ObservableRegionContext", typeof(ObservableObject<object>), typeof(RegionContext), null);

        public static ObservableObject<object> GetObservableContext(DependencyObject view)
        {
            if (!(view.GetValue(ObservableRegionContextProperty) is ObservableObject<object> context))
            {
                context = new ObservableObject<object>();
                view.SetValue(ObservableRegionContextProperty, context);
            }
            return context;
        }
    }
}

namespace Prism.Common
{
    /// <summary>A value that tells when it changes.</summary>
    public class ObservableObject<T> : FrameworkElement, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(ObservableObject<T>), new PropertyMetadata(OnValueChanged));

        public new event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ObservableObject<T>)d;
            owner.PropertyChanged?.Invoke(owner, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
