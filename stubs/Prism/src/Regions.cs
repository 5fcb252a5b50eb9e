// Stand-in for Prism (Prism.Wpf): Prism.Regions, regions that hold, activate and navigate views, their manager and registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    /// <summary>The views of a region, in order, telling bindings of each change.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    /// <summary>A list of views that a region fills and empties.</summary>
    public class ViewsCollection : IViewsCollection
    {
        private readonly List<object> _items = new List<object>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool Contains(object value) => _items.Contains(value);

        internal void Insert(object view)
        {
            _items.Add(view);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, view, _items.Count - 1));
        }

        internal void Remove(object view)
        {
            var index = _items.IndexOf(view);
            if (index < 0)
                return;
            _items.RemoveAt(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, view, index));
        }

        internal void Sort(Comparison<object> comparison)
        {
            var sorted = _items.OrderBy(v => v, Comparer<object>.Create(comparison)).ToList();
            if (sorted.SequenceEqual(_items))
                return;
            _items.Clear();
            _items.AddRange(sorted);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<object> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegion : INavigateAsync, INotifyPropertyChanged
    {
        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        object Context { get; set; }

        string Name { get; set; }

        Comparison<object> SortComparison { get; set; }

        IRegionManager RegionManager { get; set; }

        IRegionBehaviorCollection Behaviors { get; }

        IRegionNavigationService NavigationService { get; set; }

        IRegionManager Add(object view);

        IRegionManager Add(object view, string viewName);

        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);

        void Remove(object view);

        void RemoveAll();

        void Activate(object view);

        void Deactivate(object view);

        object GetView(string viewName);
    }

    public interface INavigateAsync
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>A region whose views are shown and activated one by one.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private readonly Dictionary<object, string> _viewNames = new Dictionary<object, string>();
        private string _name;
        private object _context;
        private IRegionManager _regionManager;
        private IRegionNavigationService _navigationService;
        private Comparison<object> _sortComparison = DefaultSortComparison;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionBehaviorCollection Behaviors { get; }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != null && _name != value)
                    throw new InvalidOperationException($"The region name was already set to {_name}; it cannot become {value}.");
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("A region name cannot be empty.");
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public object Context
        {
            get => _context;
            set
            {
                if (_context == value)
                    return;
                _context = value;
                OnPropertyChanged(nameof(Context));
            }
        }

        public IRegionManager RegionManager
        {
            get => _regionManager;
            set
            {
                if (_regionManager == value)
                    return;
                _regionManager = value;
                OnPropertyChanged(nameof(RegionManager));
            }
        }

        public Comparison<object> SortComparison
        {
            get => _sortComparison;
            set
            {
                _sortComparison = value;
                _views.Sort(_sortComparison);
            }
        }

        public IRegionNavigationService NavigationService
        {
            get
            {
                if (_navigationService == null)
                {
                    _navigationService = ContainerLocator.Container.Resolve<IRegionNavigationService>();
                    _navigationService.Region = this;
                }
                return _navigationService;
            }
            set => _navigationService = value;
        }

        public IRegionManager Add(object view) => Add(view, null, false);

        public IRegionManager Add(object view, string viewName) => Add(view, viewName, false);

        public virtual IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view))
                throw new InvalidOperationException("The view is already in the region.");
            if (!string.IsNullOrEmpty(viewName))
            {
                if (_viewNames.ContainsValue(viewName))
                    throw new InvalidOperationException($"The region already holds a view named {viewName}.");
                _viewNames[view] = viewName;
            }
            var manager = createRegionManagerScope ? RegionManager?.CreateRegionManager() : RegionManager;
            if (view is DependencyObject dependencyObject)
            {
                if (createRegionManagerScope)
                    Regions.RegionManager.SetRegionManager(dependencyObject, manager);
                else if (Regions.RegionManager.GetRegionManager(dependencyObject) == null && RegionManager != null)
                    Regions.RegionManager.SetRegionManager(dependencyObject, RegionManager);
            }
            _views.Insert(view);
            _views.Sort(_sortComparison);
            return manager;
        }

        public virtual void Remove(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException("The view is not in the region.", nameof(view));
            _activeViews.Remove(view);
            _viewNames.Remove(view);
            _views.Remove(view);
            if (view is DependencyObject dependencyObject && Regions.RegionManager.GetRegionManager(dependencyObject) == RegionManager)
                dependencyObject.ClearValue(Regions.RegionManager.RegionManagerProperty);
        }

        public void RemoveAll()
        {
            foreach (var view in _views.ToList())
                Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException("The view is not in the region.", nameof(view));
            if (!_activeViews.Contains(view))
                _activeViews.Insert(view);
        }

        public virtual void Deactivate(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException("The view is not in the region.", nameof(view));
            _activeViews.Remove(view);
        }

        public object GetView(string viewName) => _viewNames.FirstOrDefault(p => p.Value == viewName).Key;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback) =>
            RequestNavigate(target, navigationCallback, null);

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) =>
            NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);

        /// <summary>Orders views by their ViewSortHint (views without one keep their place, first).</summary>
        public static int DefaultSortComparison(object x, object y) =>
            string.Compare(ViewSortHintAttribute.Of(x), ViewSortHintAttribute.Of(y), StringComparison.Ordinal);

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>A region with at most one active view: activating one deactivates the other.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            var current = ActiveViews.FirstOrDefault();
            if (current != null && current != view && Views.Contains(current))
                Deactivate(current);
            base.Activate(view);
        }
    }

    /// <summary>A region whose views are all active.</summary>
    public class AllActiveRegion : Region
    {
        public override IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            var manager = base.Add(view, viewName, createRegionManagerScope);
            base.Activate(view);
            return manager;
        }

        public override void Deactivate(object view) =>
            throw new InvalidOperationException("A view of an all-active region cannot be deactivated.");
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint)
        {
            Hint = hint;
        }

        public string Hint { get; }

        internal static string Of(object view)
        {
            var type = view?.GetType();
            return (type?.GetCustomAttributes(typeof(ViewSortHintAttribute), true).FirstOrDefault() as ViewSortHintAttribute)?.Hint ?? string.Empty;
        }
    }

    /// <summary>A view or view model that decides whether its region keeps it once it is no longer active.</summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    /// <summary>A view or view model told when it is navigated to and from.</summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>A view or view model that may hold up or refuse a navigation away from it.</summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    /// <summary>The parameters of a navigation, also read from the target's query string.</summary>
    public class NavigationParameters : ParametersBase
    {
        public NavigationParameters()
        {
        }

        public NavigationParameters(string query) : base(query)
        {
        }
    }

    /// <summary>What a navigation is about: the service doing it, its target and its parameters.</summary>
    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri) : this(navigationService, uri, null)
        {
        }

        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            var query = uri == null ? null : UriParsing.GetQuery(uri);
            Parameters = new NavigationParameters(query);
            if (navigationParameters != null)
            {
                foreach (var parameter in navigationParameters)
                    Parameters.Add(parameter.Key, parameter.Value);
            }
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    internal static class UriParsing
    {
        public static string GetQuery(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.Query : uri.OriginalString;
            var index = text.IndexOf('?');
            return index < 0 ? string.Empty : text.Substring(index);
        }

        public static string GetPath(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            var index = text.IndexOf('?');
            return (index < 0 ? text : text.Substring(0, index)).Trim('/');
        }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool? Result { get; }

        public Exception Error { get; }

        public NavigationContext Context { get; }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext ?? throw new ArgumentNullException(nameof(navigationContext));
        }

        public NavigationContext NavigationContext { get; }

        public Uri Uri => NavigationContext.Uri;
    }

    public class RegionNavigationFailedEventArgs : EventArgs
    {
        public RegionNavigationFailedEventArgs(NavigationContext navigationContext, Exception error = null)
        {
            NavigationContext = navigationContext;
            Error = error;
        }

        public NavigationContext NavigationContext { get; }

        public Exception Error { get; }

        public Uri Uri => NavigationContext?.Uri;
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }

        NavigationParameters Parameters { get; set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }

        public NavigationParameters Parameters { get; set; }
    }

    /// <summary>The history of a region's navigations, to go back and forward in.</summary>
    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        IRegionNavigationJournalEntry CurrentEntry { get; }

        INavigateAsync NavigationTarget { get; set; }

        void GoBack();

        void GoForward();

        void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory);

        void Clear();
    }

    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<IRegionNavigationJournalEntry> _backStack = new Stack<IRegionNavigationJournalEntry>();
        private readonly Stack<IRegionNavigationJournalEntry> _forwardStack = new Stack<IRegionNavigationJournalEntry>();
        private bool _isNavigatingInternal;

        public INavigateAsync NavigationTarget { get; set; }

        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }

        public bool CanGoBack => _backStack.Count > 0;

        public bool CanGoForward => _forwardStack.Count > 0;

        public void GoBack()
        {
            if (!CanGoBack)
                return;
            var entry = _backStack.Peek();
            InternalNavigate(entry, result =>
            {
                if (result == true)
                {
                    if (CurrentEntry != null)
                        _forwardStack.Push(CurrentEntry);
                    _backStack.Pop();
                    CurrentEntry = entry;
                }
            });
        }

        public void GoForward()
        {
            if (!CanGoForward)
                return;
            var entry = _forwardStack.Peek();
            InternalNavigate(entry, result =>
            {
                if (result == true)
                {
                    if (CurrentEntry != null)
                        _backStack.Push(CurrentEntry);
                    _forwardStack.Pop();
                    CurrentEntry = entry;
                }
            });
        }

        public void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory)
        {
            if (_isNavigatingInternal)
                return;
            if (CurrentEntry != null)
                _backStack.Push(CurrentEntry);
            _forwardStack.Clear();
            CurrentEntry = persistInHistory ? entry : null;
        }

        public void Clear()
        {
            CurrentEntry = null;
            _backStack.Clear();
            _forwardStack.Clear();
        }

        private void InternalNavigate(IRegionNavigationJournalEntry entry, Action<bool?> callback)
        {
            _isNavigatingInternal = true;
            NavigationTarget.RequestNavigate(entry.Uri, result =>
            {
                _isNavigatingInternal = false;
                callback(result.Result);
            }, entry.Parameters);
        }
    }

    public interface IRegionNavigationService : INavigateAsync
    {
        IRegion Region { get; set; }

        IRegionNavigationJournal Journal { get; }

        event EventHandler<RegionNavigationEventArgs> Navigating;

        event EventHandler<RegionNavigationEventArgs> Navigated;

        event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;
    }

    /// <summary>Navigates a region: asks the current views to confirm, finds or builds the target view, activates it and tells both sides.</summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IContainerProvider _container;
        private readonly IRegionNavigationContentLoader _regionNavigationContentLoader;
        private NavigationContext _currentNavigationContext;

        public RegionNavigationService(IContainerExtension container, IRegionNavigationContentLoader regionNavigationContentLoader, IRegionNavigationJournal journal)
        {
            _container = container;
            _regionNavigationContentLoader = regionNavigationContentLoader;
            Journal = journal;
            Journal.NavigationTarget = this;
        }

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; }

        public event EventHandler<RegionNavigationEventArgs> Navigating;

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback) =>
            RequestNavigate(target, navigationCallback, null);

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            navigationCallback ??= _ => { };
            try
            {
                DoNavigate(target, navigationCallback, navigationParameters);
            }
            catch (Exception ex)
            {
                NotifyNavigationFailed(new NavigationContext(this, target, navigationParameters), navigationCallback, ex);
            }
        }

        private void DoNavigate(Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (Region == null)
                throw new InvalidOperationException("The navigation service has no region.");
            _currentNavigationContext = new NavigationContext(this, source, navigationParameters);
            RequestCanNavigateFromOnCurrentlyActiveView(_currentNavigationContext, navigationCallback, Region.ActiveViews.ToArray(), 0);
        }

        /// <summary>Asks each active view (and its view model) that confirms navigation, one after another.</summary>
        private void RequestCanNavigateFromOnCurrentlyActiveView(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, object[] activeViews, int index)
        {
            if (index >= activeViews.Length)
            {
                ExecuteNavigation(navigationContext, activeViews, navigationCallback);
                return;
            }
            var view = activeViews[index];
            if (view is IConfirmNavigationRequest viewConfirm)
            {
                viewConfirm.ConfirmNavigationRequest(navigationContext, canNavigate =>
                {
                    if (canNavigate && navigationContext == _currentNavigationContext)
                        RequestCanNavigateFromOnCurrentlyActiveViewModel(navigationContext, navigationCallback, activeViews, index);
                    else
                        NotifyNavigationFailed(navigationContext, navigationCallback, null);
                });
            }
            else
            {
                RequestCanNavigateFromOnCurrentlyActiveViewModel(navigationContext, navigationCallback, activeViews, index);
            }
        }

        private void RequestCanNavigateFromOnCurrentlyActiveViewModel(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, object[] activeViews, int index)
        {
            if (activeViews[index] is FrameworkElement element && element.DataContext is IConfirmNavigationRequest viewModelConfirm)
            {
                viewModelConfirm.ConfirmNavigationRequest(navigationContext, canNavigate =>
                {
                    if (canNavigate && navigationContext == _currentNavigationContext)
                        RequestCanNavigateFromOnCurrentlyActiveView(navigationContext, navigationCallback, activeViews, index + 1);
                    else
                        NotifyNavigationFailed(navigationContext, navigationCallback, null);
                });
            }
            else
            {
                RequestCanNavigateFromOnCurrentlyActiveView(navigationContext, navigationCallback, activeViews, index + 1);
            }
        }

        private void ExecuteNavigation(NavigationContext navigationContext, object[] activeViews, Action<NavigationResult> navigationCallback)
        {
            try
            {
                foreach (var activeView in activeViews)
                    MvvmHelpers.ViewAndViewModelAction<INavigationAware>(activeView, n => n.OnNavigatedFrom(navigationContext));

                Navigating?.Invoke(this, new RegionNavigationEventArgs(navigationContext));

                var view = _regionNavigationContentLoader.LoadContent(Region, navigationContext);

                Region.Activate(view);

                Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = navigationContext.Uri, Parameters = navigationContext.Parameters }, true);

                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedTo(navigationContext));

                navigationCallback(new NavigationResult(navigationContext, true));

                Navigated?.Invoke(this, new RegionNavigationEventArgs(navigationContext));
            }
            catch (Exception ex)
            {
                NotifyNavigationFailed(navigationContext, navigationCallback, ex);
            }
        }

        private void NotifyNavigationFailed(NavigationContext navigationContext, Action<NavigationResult> navigationCallback, Exception error)
        {
            var result = error != null ? new NavigationResult(navigationContext, error) : new NavigationResult(navigationContext, false);
            navigationCallback(result);
            NavigationFailed?.Invoke(this, new RegionNavigationFailedEventArgs(navigationContext, error));
        }
    }

    public interface IRegionNavigationContentLoader
    {
        object LoadContent(IRegion region, NavigationContext navigationContext);
    }

    /// <summary>Finds the navigation target among a region's views (asking INavigationAware ones), or builds and adds it.</summary>
    public class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        private readonly IContainerExtension _container;

        public RegionNavigationContentLoader(IContainerExtension container)
        {
            _container = container;
        }

        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            if (region == null)
                throw new ArgumentNullException(nameof(region));
            if (navigationContext == null)
                throw new ArgumentNullException(nameof(navigationContext));

            var candidateTargetContract = GetContractFromNavigationContext(navigationContext);
            var candidates = GetCandidatesFromRegion(region, candidateTargetContract);
            var acceptingCandidates = candidates.Where(v =>
            {
                if (v is INavigationAware navigationAware && !navigationAware.IsNavigationTarget(navigationContext))
                    return false;
                if (v is FrameworkElement element && element.DataContext is INavigationAware viewModel && !viewModel.IsNavigationTarget(navigationContext))
                    return false;
                return true;
            });
            var view = acceptingCandidates.FirstOrDefault();
            if (view != null)
                return view;

            view = CreateNewRegionItem(candidateTargetContract);
            region.Add(view);
            return view;
        }

        protected virtual object CreateNewRegionItem(string candidateTargetContract)
        {
            try
            {
                return _container.Resolve(typeof(object), candidateTargetContract);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Cannot create navigation target {0}.", candidateTargetContract), ex);
            }
        }

        protected virtual string GetContractFromNavigationContext(NavigationContext navigationContext)
        {
            var contract = Uri.UnescapeDataString(UriParsing.GetPath(navigationContext.Uri));
            return contract;
        }

        /// <summary>The region's views whose type name (or full name) is the contract.</summary>
        protected virtual IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            if (string.IsNullOrEmpty(candidateNavigationContract))
                throw new ArgumentNullException(nameof(candidateNavigationContract));
            return region.Views.Where(v =>
                string.Equals(v.GetType().Name, candidateNavigationContract, StringComparison.Ordinal) ||
                string.Equals(v.GetType().FullName, candidateNavigationContract, StringComparison.Ordinal)).ToList();
        }
    }

    public class ViewRegisteredEventArgs : EventArgs
    {
        public ViewRegisteredEventArgs(string regionName, Func<object> getViewDelegate)
        {
            RegionName = regionName;
            GetView = getViewDelegate;
        }

        public string RegionName { get; }

        public Func<object> GetView { get; }
    }

    public class ViewRegistrationException : Exception
    {
        public ViewRegistrationException(string message) : base(message)
        {
        }

        public ViewRegistrationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>The views registered for each region name, built when the region is filled.</summary>
    public interface IRegionViewRegistry
    {
        event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        IEnumerable<object> GetContents(string regionName);

        void RegisterViewWithRegion(string regionName, Type viewType);

        void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly IContainerProvider _container;
        private readonly ListDictionary<string, Func<object>> _registeredContent = new ListDictionary<string, Func<object>>();

        public RegionViewRegistry(IContainerExtension container)
        {
            _container = container;
        }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        public IEnumerable<object> GetContents(string regionName) =>
            _registeredContent.ContainsKey(regionName) ? _registeredContent[regionName].ToList().Select(f => f()).ToList() : new List<object>();

        public void RegisterViewWithRegion(string regionName, Type viewType) =>
            RegisterViewWithRegion(regionName, () => _container.Resolve(viewType));

        public void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            _registeredContent.Add(regionName, getContentDelegate);
            ContentRegistered?.Invoke(this, new ViewRegisteredEventArgs(regionName, getContentDelegate));
        }
    }
}
