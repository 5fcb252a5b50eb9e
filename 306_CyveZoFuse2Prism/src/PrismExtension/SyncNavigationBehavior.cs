/*
 * Keeps a navigation control in step with a region's navigation service. It publishes navigating
 * and navigated events through the event aggregator. The navigation control is found by walking up
 * the visual tree from the host control. After a successful navigation it selects the item whose
 * target equals the URI path or whose highlight criteria holds, and animates the carrot to it.
 * After a failure it sets the veto on the navigation controls instead. The failure flag and the
 * two match predicates are fields shared between the event handlers and the tree searches.
 * UnhookEvents detaches the handlers that OnAttach subscribes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Prism.Events;
using Prism.Regions;
using Prism.Regions.Behaviors;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Prism.PrismExtension.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    public class SyncNavigationBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        #region properties

        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Set by the failure handler and consumed once by SyncNavigation, which resets it.
        /// </summary>
        private bool _IsFailed;
        /// <summary>
        /// This is the starting point of every tree search; if it is not a FrameworkElement, no
        /// item is ever selected.
        /// </summary>
        public DependencyObject HostControl { get; set; }

        #endregion

        #region constructors

        public SyncNavigationBehavior(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
        }
        #endregion

        #region RegionBehavior override

        /// <summary>
        /// Nothing in this class unsubscribes these handlers except the static UnhookEvents.
        /// </summary>
        protected override void OnAttach()
        {
            Region.NavigationService.Navigating += OnRegionNavigating;
            Region.NavigationService.Navigated += OnRegionNavigated;
            Region.NavigationService.NavigationFailed += NavigationService_NavigationFailed;
        }

        private void NavigationService_NavigationFailed(object? sender, RegionNavigationFailedEventArgs e)
        {
            // Need this here because NavigationService_NavigationFailed will be called before OnRegionNavigated
            _IsFailed = true;

            // Prevent navigation carrot from animating to location
            SetNavigationVetoForFailedNavigation();
        }

        private void OnRegionNavigating(object? sender, RegionNavigationEventArgs e)
        {
            _EventAggregator.GetEvent<PrismNavigatingEvent>().Publish(e.Uri);
        }

        /// <summary>
        /// The lookup below uses the predicates that Navigation has just rebuilt from e.Uri, so the
        /// veto is cleared only on a control holding a matching item.
        /// </summary>
        private void OnRegionNavigated(object? sender, RegionNavigationEventArgs e)
        {
            Navigation(e.Uri);
            _EventAggregator.GetEvent<PrismNavigatedEvent>().Publish(e.Uri);

            Controls.Navigation.Navigation? navigationViewModel = GetRegionContainerNavigation(HostControl);
            if (navigationViewModel != null)
            {
                navigationViewModel.IsNavigationVeto = false;
            }
        }

        /// <summary>
        /// Unlike the single lookup, this applies no item predicate: every control at the first
        /// ancestor level that has any control is vetoed.
        /// </summary>
        private void SetNavigationVetoForFailedNavigation()
        {
            List<Controls.Navigation.Navigation>? navigation = GetRegionContainerNavigationList(HostControl);

            if (navigation != null && navigation.Any())
            {
                foreach (Controls.Navigation.Navigation nav in navigation)
                {
                    nav.IsNavigationVeto = true;
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// The predicates are rebuilt on every navigation, so the searches always test against the
        /// latest URI.
        /// </summary>
        private void Navigation(Uri uri)
        {
            _MatchesHighlightCriteria = x => x.HighLightCriteria();
            // The query string is dropped before comparing, e.g. "Orders?id=5" is compared to
            // Target as "Orders".
            _MatchesNavigationTarget = x => uri.OriginalString.Split('?')[0] == x.Target;
            if (HostControl is FrameworkElement viewElex)
            {
                if (viewElex.IsLoaded)
                {
                    SyncNavigation();
                }
                else
                {
                    // Syncing waits until the host is loaded, since the tree search needs a
                    // connected visual tree.
                    viewElex.Loaded += HostControl_Loaded;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it detaches itself before syncing, so later Loaded events do not
        /// resync.
        /// </summary>
        private void HostControl_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).Loaded -= HostControl_Loaded;
            SyncNavigation();
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types",
            Justification = "Some are too much generic")]
        private void SyncNavigation()
        {
            Controls.Navigation.Navigation? navigationViewModel = GetRegionContainerNavigation(HostControl);

            if (navigationViewModel == null ||
                navigationViewModel.NavigationItems == null)
            {
                return;
            }

            // A failed navigation vetoes the carrot move instead of selecting, and the flag is
            // cleared so only the next sync is affected.
            if (_IsFailed)
            {
                navigationViewModel.IsNavigationVeto = true;
                _IsFailed = false;
                return;
            }

            // While the control reports it is already navigating, the current selection is left
            // untouched.
            if (navigationViewModel.IsNavigating)
            {
                return;
            }
            NavigationItem? navItem = null;
            // Takes the first item in list order that satisfies either predicate, so an item whose
            // highlight criteria holds can win over a later exact target match.
            navItem = navigationViewModel.NavigationItems.FirstOrDefault(x => _MatchesHighlightCriteria(x) || _MatchesNavigationTarget(x));
            if (navItem != null)
            {
                navigationViewModel.CurrentNavigationItem = navItem;
                navigationViewModel.AnimateCarrot(navItem);
                navItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Finds the nearest ancestor implementing IRegionsContainer, then searches its descendants
        /// for a navigation control with an item matching either predicate. If there is none, it
        /// recurses from that container's logical parent, or visual parent, widening outward.
        /// Returns null when no such ancestor exists or when the walk reaches a parent that is not
        /// a FrameworkElement.
        /// </summary>
        private Controls.Navigation.Navigation? GetRegionContainerNavigation(DependencyObject viewItem)
        {
            Controls.Navigation.Navigation? navItem = null;
            if (viewItem != null)
            {
                FrameworkElement ancestorRegionContainerView = viewItem.FindAncestor<FrameworkElement>(typeof(IRegionsContainer));
                if (ancestorRegionContainerView != null)
                {
                    IEnumerable<Controls.Navigation.Navigation>? navigations = ancestorRegionContainerView.FindChildren<Controls.Navigation.Navigation>();
                    navItem = navigations?.ToList().FirstOrDefault(
                        nav => nav?.NavigationItems?
                            .Any(x => _MatchesNavigationTarget(x) || _MatchesHighlightCriteria(x)) ?? false);

                    if (navItem != null)
                    {
                        return navItem;
                    }

                    // search within container from region
                    ancestorRegionContainerView = (ancestorRegionContainerView.Parent ?? VisualTreeHelper.GetParent(ancestorRegionContainerView)) as FrameworkElement;
                    // A parent that is null or not a FrameworkElement ends the walk, and null is
                    // returned.
                    if (ancestorRegionContainerView != null)
                    {
                        return GetRegionContainerNavigation(ancestorRegionContainerView);
                    }
                }
            }
            return navItem;
        }

        /// <summary>
        /// Uses the same outward walk as GetRegionContainerNavigation, but returns every navigation
        /// control at the first level that has any. Returns null if none are found.
        /// </summary>
        private List<Controls.Navigation.Navigation>? GetRegionContainerNavigationList(DependencyObject viewItem)
        {
            List<Controls.Navigation.Navigation>? navigation = null;
            if (viewItem != null)
            {
                FrameworkElement ancestorRegionContainerView = viewItem.FindAncestor<FrameworkElement>(typeof(IRegionsContainer));
                if (ancestorRegionContainerView != null)
                {
                    IEnumerable<Controls.Navigation.Navigation>? navigations = ancestorRegionContainerView.FindChildren<Controls.Navigation.Navigation>();
                    List<Controls.Navigation.Navigation>? navItems = navigations?.ToList();

                    if (navItems != null && navItems.Count > 0)
                    {
                        return navItems;
                    }

                    ancestorRegionContainerView = (ancestorRegionContainerView.Parent ?? VisualTreeHelper.GetParent(ancestorRegionContainerView)) as FrameworkElement;
                    if (ancestorRegionContainerView != null)
                    {
                        return GetRegionContainerNavigationList(ancestorRegionContainerView);
                    }
                }
            }
            return navigation;
        }

        #endregion

        #region sync with navigation tab

        /// <summary>
        /// These default to matching nothing, so lookups made before the first navigation find no
        /// item.
        /// </summary>
        private Func<NavigationItem, bool> _MatchesHighlightCriteria = x => false;
        private Func<NavigationItem, bool> _MatchesNavigationTarget = x => false;
        #endregion

        /// <summary>
        /// Only a behavior registered under the key "SyncNavigationBehavior" is found. Under any
        /// other key, or with a null region, nothing is detached.
        /// </summary>
        public static void UnhookEvents(IRegion? region)
        {
            if (region?.Behaviors?.FirstOrDefault(x => x.Key == "SyncNavigationBehavior").Value is SyncNavigationBehavior syncNavigationBehavior)
            {
                region.NavigationService.Navigating -= syncNavigationBehavior.OnRegionNavigating;
                region.NavigationService.Navigated -= syncNavigationBehavior.OnRegionNavigated;
                region.NavigationService.NavigationFailed -= syncNavigationBehavior.NavigationService_NavigationFailed;
            }
        }
    }
}
