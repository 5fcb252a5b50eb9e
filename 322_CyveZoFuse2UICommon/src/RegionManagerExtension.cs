/*
 * Issues and defers Prism region navigations on the UI dispatcher, asks views to confirm or veto a
 * navigation, deactivates views and answers questions about region contents. All of this shares
 * static state: NavigateTo and ThenTo put view names on a queue that In later takes from, so the
 * fluent order NavigateTo(view).In(region) matters. A request whose region does not exist yet, or
 * that arrives while a navigation is running and others are already waiting, goes to a pending
 * list. RequestNavigate sets a busy flag, raises Navigating, and in Prism's completion callback
 * re-issues pending requests for that region, clears the flag and raises Navigated.
 */
using Prism.Regions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Application = System.Windows.Application;

namespace CyveZo.Fuse2.UICommon
{
    public static class RegionManagerExtension
    {
        #region Local Fields & Cons

        /// <summary>
        /// View names in FIFO order: NavigateTo and ThenTo add to the back, FindViewName and the
        /// error path in RequestNavigate take from the front.
        /// </summary>
        private static ConcurrentQueue<string> _ViewQueue;
        private static List<KeyValuePair<string, string>> _Unnavigated = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Requests not yet sent to Prism, kept in arrival order; AttemptNavigationForRegionViews
        /// removes and re-issues those for one region.
        /// </summary>
        private static List<NavigationRequest> _QueuedNavigationRequests = new List<NavigationRequest>();
        /// <summary>
        /// True from the start of RequestNavigate until its completion callback, or until it finds
        /// the region missing.
        /// </summary>
        private static bool _IsNavigating;
        #endregion



        /// <summary>
        /// Fallback used only when Application.Current is null; if both are null, NavigateTo, In
        /// and NavigateToViewInRegion do nothing.
        /// </summary>
        public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Both events are raised with a null sender, Navigating before each Prism request and
        /// Navigated after its callback, or at once when the region is missing.
        /// </summary>
        public static event EventHandler<NavigationRequestEventArgs> Navigating;
        public static event EventHandler<NavigationRequestEventArgs> Navigated;

        static RegionManagerExtension()
        {
            _ViewQueue = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Only records the view name; nothing navigates until In takes it. Invoke is synchronous,
        /// so the name is queued before this returns.
        /// </summary>
        public static IRegionManager NavigateTo(this IRegionManager regionManager, string viewName)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
            dispatcher?.Invoke(() => _ViewQueue.Enqueue(viewName));
            return regionManager;
        }

        /// <summary>
        /// Takes the oldest queued view name (null if NavigateTo was not called first) and
        /// navigates at once unless a navigation is running and requests are already pending. For
        /// example, with _IsNavigating true but an empty pending list it still navigates; with the
        /// region not created yet the request, parameters included, is pending instead.
        /// </summary>
        public static IRegionManager In(this IRegionManager regionManager, string regionName, NavigationParameters parameters = default)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
            dispatcher?.Invoke(() =>
            {
                string viewName = FindViewName(regionManager, regionName);
                if (!_IsNavigating || _QueuedNavigationRequests.Any() == false)
                {
                    if (regionManager.Regions.Any(x => x.Name == regionName))
                    {
                        IRegion region = regionManager.Regions[regionName];
                        CyveZoLogger.Instance.Log($"Requesting navigate to {viewName} in region {regionName}", Category.Info);
                        RequestNavigate(regionManager, regionName, viewName, parameters);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log($"{viewName} for region {regionName} is queued because {regionName} is not yet created", Category.Info);
                        _QueuedNavigationRequests.Add(new NavigationRequest(regionName, viewName) { Parameters = parameters });
                    }
                }
                else
                {
                    CyveZoLogger.Instance.Log($"{viewName} for region {regionName} is queued because _IsNavigating is {_IsNavigating} or _QueuedNavigationRequests.Any() is {_QueuedNavigationRequests.Any()}", Category.Info);
                    _QueuedNavigationRequests.Add(new NavigationRequest(regionName, viewName) { Parameters = parameters });
                }
            });
            return regionManager;
        }

        /// <summary>
        /// Same decision as In but with the view name given directly, leaving the view queue
        /// untouched. Deferral on a busy navigator needs both conditions: _IsNavigating true with
        /// nothing pending still navigates immediately.
        /// </summary>
        public static IRegionManager NavigateToViewInRegion(this IRegionManager regionManager, string viewName, string regionName, NavigationParameters parameters = default)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
            dispatcher?.Invoke(() =>
            {
                // If we are currently navigating all other requests must be queued
                if (_IsNavigating && _QueuedNavigationRequests.Any())
                {
                    CyveZoLogger.Instance.Log($"{viewName} for region {regionName} is queued because _IsNavigating is {_IsNavigating} or _QueuedNavigationRequests.Any() is {_QueuedNavigationRequests.Any()}", Category.Info);
                    _QueuedNavigationRequests.Add(new NavigationRequest(regionName, viewName) { Parameters = parameters });
                    return;
                }

                if (regionManager.Regions.Any(r => r.Name == regionName))
                {
                    CyveZoLogger.Instance.Log($"Requesting navigate to {viewName} in region {regionName}", Category.Info);
                    RequestNavigate(regionManager, regionName, viewName, parameters);
                }
                else
                {
                    CyveZoLogger.Instance.Log($"{viewName} for region {regionName} is queued because {regionName} is not yet created", Category.Info);
                    _QueuedNavigationRequests.Add(new NavigationRequest(regionName, viewName) { Parameters = parameters });
                }
            });
            return regionManager;
        }

        /// <summary>
        /// Matches a pending request by the type's short Name, ignoring case.
        /// </summary>
        public static bool IsViewTypeInUnNavigated(this Type viewType)
        {
            return _QueuedNavigationRequests.Any(x => x.ViewName.Equals(viewType?.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Compares region names with ordinal string equality.
        /// </summary>
        public static bool HasViewsPendingNavigation(this IRegion region)
        {
            return _QueuedNavigationRequests.Any(x => x.RegionName == region.Name);
        }

        public static void RemoveItemFromUnNavigated(this IRegion region, Type viewType)
        {
        }

        public static void AttemptNavigationForRegionView(this IRegion region, object view)
        {
            string viewName = view.GetType().Name;
        }

        /// <summary>
        /// Re-issues, in arrival order, every pending request for this region.
        /// </summary>
        public static void AttemptNavigationForRegionViews(this IRegion region)
        {
            if (_QueuedNavigationRequests?.Any() == true)
            {
                // ToList takes a snapshot, so removing items from the pending list inside the loop
                // does not break the enumeration.
                IEnumerable<NavigationRequest> queuedItemsForRegion = _QueuedNavigationRequests.Where(x => x.RegionName == region.Name).ToList();
                if (queuedItemsForRegion.Any())
                {
                    foreach (NavigationRequest item in queuedItemsForRegion)
                    {
                        // Removing each item before sending it keeps a re-entrant call, from
                        // RequestNavigate's callback, from sending the same request again.
                        _QueuedNavigationRequests.Remove(item);
                        RequestNavigate(region.RegionManager, item.RegionName, item.ViewName, item.Parameters);
                    }
                    _QueuedNavigationRequests.RemoveAll(x => queuedItemsForRegion.Contains(x));
                }
            }
        }

        /// <summary>
        /// Sends one navigation to Prism using the view name as a relative Uri. Navigated is raised
        /// in every case, including after an error; when the region is missing the request is
        /// dropped without being stored as pending.
        /// </summary>
        private static void RequestNavigate(IRegionManager regionManager, string regionName, string viewName, NavigationParameters parameters = default)
        {
            NavigationRequest navigationRequest = new NavigationRequest(regionName, viewName) { Parameters = parameters };
            _IsNavigating = true;
            Navigating?.Invoke(null, new NavigationRequestEventArgs(navigationRequest));
            if (regionManager.Regions.ContainsRegionWithName(regionName))
            {
                regionManager.RequestNavigate(regionName, new Uri(viewName, UriKind.Relative), (e) =>
                {
                    // if for some reason navigation is not responding, then we have to force to complete
                    if (e.Error != null)
                    {
                        CyveZoLogger.Instance.Log(e.Error.Message, Category.Exception);
                        // Result is nullable, so a null result also passes this test; the front
                        // queued view name is then stored as pending for this region, without
                        // parameters.
                        if (e.Result != false && !_ViewQueue.IsEmpty)
                        {
                            _ViewQueue.TryDequeue(out string viewNameToReset);
                            _QueuedNavigationRequests.Add(new NavigationRequest(regionName, viewNameToReset));
                        }
                    }

                    var region = regionManager.Regions[regionName];
                    if (region != null)
                    {
                        // Draining pending requests here chains navigations: each completion
                        // starts the next pending one for the same region.
                        if (HasViewsPendingNavigation(region))
                        {
                            AttemptNavigationForRegionViews(region);
                        }
                    }

                    _IsNavigating = false;
                    Navigated?.Invoke(null, new NavigationRequestEventArgs(navigationRequest));
                }, parameters);
            }
            else
            {
                _IsNavigating = false;
                Navigated?.Invoke(null, new NavigationRequestEventArgs(navigationRequest));
            }
        }

        /// <summary>
        /// Enqueues straight onto the concurrent queue without the dispatcher; a later In consumes
        /// the names in order.
        /// </summary>
        public static IRegionManager ThenTo(this IRegionManager regionManager, string viewName)
        {
            _ViewQueue.Enqueue(viewName);
            return regionManager;
        }

        /// <summary>
        /// Navigation whose target Uri contains the confirmer's type name, such as HomeView for a
        /// Uri of HomeView?id=1, always proceeds. Otherwise the confirmer and, for region
        /// containers, their active sub-views are checked. The callback is called with true only
        /// when nothing vetoes; on a veto it is not called here but is handed to veto holders as
        /// ContinueNavigation so they can resume later.
        /// </summary>
        public static void CheckIsNavigationVetoed(this IConfirmNavigationRequest confirmer, NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            bool isNavigationVetoed = false;

            if (navigationContext.Uri.OriginalString.Contains(confirmer.GetType().Name))
            {
                isNavigationVetoed = false;
            }
            else
            {
                isNavigationVetoed = CheckNavigationVeto(confirmer, continuationCallback);
            }

            if (!isNavigationVetoed && continuationCallback != null)
            {
                continuationCallback(!isNavigationVetoed);
            }
        }

        /// <summary>
        /// Asks in turn each active view of the region, or its DataContext, that confirms
        /// navigation; the callback is called once, with false at the first refusal, else with true
        /// (also with no such region, no active views or none that confirm).
        /// </summary>
        public static void ConfirmActiveViewsNavigationInTurn(this IRegionManager regionManager, string regionName, NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // ToList fixes the set of confirmers, so the asynchronous chain indexes a stable list
            // even if ActiveViews changes while confirmers are still answering.
            var confirmers = regionManager.Regions.ContainsRegionWithName(regionName)
                ? regionManager.Regions[regionName].ActiveViews
                    .Select(view => view as IConfirmNavigationRequest ?? (view as FrameworkElement)?.DataContext as IConfirmNavigationRequest)
                    .Where(confirmer => confirmer != null).ToList()
                : new List<IConfirmNavigationRequest>();

            confirmers.ConfirmNavigationInTurn(navigationContext, continuationCallback);
        }

        /// <summary>
        /// Asks each confirmer in turn, from index on; the callback is called once, with false at
        /// the first refusal, else with true (also when there is none to ask).
        /// </summary>
        private static void ConfirmNavigationInTurn(this IList<IConfirmNavigationRequest> confirmers, NavigationContext navigationContext, Action<bool> continuationCallback, int index = 0)
        {
            // Recursion ends once every confirmer has agreed; an empty list reaches this at once.
            if (index == confirmers.Count)
            {
                continuationCallback(true);
                return;
            }
            // The next confirmer is asked only from inside the previous one's answer, so asking
            // stays sequential even when confirmers answer later.
            confirmers[index].ConfirmNavigationRequest(navigationContext, canNavigate =>
            {
                if (canNavigate)
                {
                    confirmers.ConfirmNavigationInTurn(navigationContext, continuationCallback, index + 1);
                }
                else
                {
                    continuationCallback(false);
                }
            });
        }

        /// <summary>
        /// Checks the view's own DataContext first; only when that does not veto does it descend,
        /// for IRegionsContainer views, into the active views of their named regions, recursively.
        /// </summary>
        private static bool CheckNavigationVeto(object view, Action<bool> navigationProceedAction)
        {
            bool isNavigationVetoed = IsNavigationVetoed(view, navigationProceedAction);

            if (!isNavigationVetoed)
            {
                if (!(view is IRegionsContainer regionsContainer))
                {
                    isNavigationVetoed |= IsNavigationVetoed(view, navigationProceedAction);
                }
                else
                {
                    isNavigationVetoed |= CheckAnySubViewVeto(regionsContainer, navigationProceedAction);
                }
            }

            return isNavigationVetoed;
        }

        /// <summary>
        /// Uses the region manager attached to the container through Prism's attached property;
        /// with none, or when the container is not a DependencyObject, nothing is vetoed. Named
        /// regions that the manager does not know are skipped.
        /// </summary>
        private static bool CheckAnySubViewVeto(IRegionsContainer regionsContainer, Action<bool> navigationProceedAction)
        {
            bool isNavigationVetoed = false;
            IRegionManager regionManager = null;
            if (regionsContainer is DependencyObject)
            {
                regionManager = Prism.Regions.RegionManager.GetRegionManager(regionsContainer as DependencyObject);
            }

            if (regionManager != null)
            {
                foreach (string regionName in regionsContainer.Regions)
                {
                    IRegion region = regionManager.Regions.ContainsRegionWithName(regionName) ? regionManager.Regions[regionName] : null;
                    if (region != null)
                    {
                        foreach (object view in region.ActiveViews)
                        {
                            isNavigationVetoed |= CheckNavigationVeto(view, navigationProceedAction);
                            if (isNavigationVetoed)
                            {
                                // Leaves only the current region's views; later regions are still
                                // walked, but the result stays true once any view vetoes.
                                break;
                            }
                        }
                    }
                }
            }

            return isNavigationVetoed;
        }

        /// <summary>
        /// Deactivates the first active view, and only in a SingleActiveRegion; other region kinds
        /// and unknown region names are left alone.
        /// </summary>
        public static void DeactivateCurrentViewInRegion(this IRegionManager regionManager, string regionName)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
            dispatcher.Invoke(() =>
            {
                if (regionManager.Regions.ContainsRegionWithName(regionName))
                {
                    IRegion region = regionManager.Regions[regionName];
                    if (region is SingleActiveRegion &&
                        region.ActiveViews.Any())
                    {
                        object currentView = region.ActiveViews.FirstOrDefault();
                        if (currentView != null)
                        {
                            region.Deactivate(currentView);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Searches SingleActiveRegion regions for a view that is the given object or whose
        /// DataContext is that object, by reference, and deactivates it in the first region found.
        /// </summary>
        public static void DeactivateView(this IRegionManager regionManager, object dataContext)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
            dispatcher.Invoke(() =>
            {
                // FirstOrDefault is used for its side effect: returning true after deactivating
                // stops the search at one region, and its result is discarded.
                regionManager.Regions?.FirstOrDefault(region =>
                {
                    if (region is SingleActiveRegion)
                    {
                        object view = region.Views?.FirstOrDefault(v =>
                        {
                            if (v == dataContext)
                            {
                                return true;
                            }

                            object viewDataContext = (v as FrameworkElement)?.DataContext;
                            // The null check keeps a null dataContext from matching views that
                            // have no DataContext.
                            if (viewDataContext != null && viewDataContext == dataContext)
                            {
                                return true;
                            }

                            return false;
                        });

                        if (view != null)
                        {
                            region.Deactivate(view);
                            return true;
                        }
                    }

                    return false;
                });
            });
        }

        /// <summary>
        /// Only a FrameworkElement whose DataContext is an INavigationVetoHolder can veto. The
        /// continuation is handed over before asking, so a holder that vetoes can resume navigation
        /// itself later.
        /// </summary>
        private static bool IsNavigationVetoed(object view, Action<bool> navigationProceedAction)
        {
            if (!(view is FrameworkElement element))
            {
                return false;
            }

            INavigationVetoHolder vetoHolder = element.DataContext as INavigationVetoHolder;
            if (vetoHolder != null)
            {
                vetoHolder.ContinueNavigation = navigationProceedAction;
            }

            if (vetoHolder == null)
            {
                return false;
            }

            return vetoHolder.IsNavigationVetoed();
        }


        /// <summary>
        /// Compares the short type Name of the first active view, case-sensitively; an unknown
        /// region or no active view gives false.
        /// </summary>
        public static bool IsCurrentActiveViewInRegion(this IRegionManager regionManager, string regionName, string viewName)
        {
            bool res = false;
            if (regionManager.Regions.ContainsRegionWithName(regionName))
            {
                IRegion region = regionManager.Regions[regionName];

                object view = region.ActiveViews.FirstOrDefault();

                res = view?.GetType().Name == viewName;
            }

            return res;
        }


        /// <summary>
        /// True when any view in the region, active or not, has a type with that short Name.
        /// </summary>
        public static bool IsViewAvailableInRegion(this IRegionManager regionManager, string regionName, string viewName)
        {
            bool res = false;
            if (regionManager.Regions.ContainsRegionWithName(regionName))
            {
                IRegion region = regionManager.Regions[regionName];

                res = region.Views.Any(x => x.GetType().Name == viewName);
            }

            return res;
        }

        /// <summary>
        /// Takes the oldest name from the view queue, null when it is empty. The loop repeats,
        /// re-queueing the name at the back, only when the region is listed by name yet
        /// ContainsRegionWithName reports it missing.
        /// </summary>
        private static string FindViewName(IRegionManager regionManager, string regionName)
        {
            bool isRegionFound = false;
            string viewName = string.Empty;
            while (!isRegionFound)
            {
                _ViewQueue.TryDequeue(out viewName);
                isRegionFound = true;
                if (!_IsNavigating || _QueuedNavigationRequests.Any() == false)
                {
                    if (regionManager.Regions.Any(x => x.Name == regionName))
                    {
                        isRegionFound = regionManager.Regions.ContainsRegionWithName(regionName);
                        if (!isRegionFound)
                        {
                            _ViewQueue.Enqueue(viewName);
                        }
                    }
                }
            }

            return viewName;
        }
    }
}
