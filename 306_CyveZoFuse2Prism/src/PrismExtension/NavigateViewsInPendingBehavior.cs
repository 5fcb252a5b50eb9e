/*
 * Region behavior that triggers navigation for views waiting on it. On attach it subscribes to the
 * region's Views collection. If views are pending, it navigates them at once, or after the Loaded
 * event when the host control is not yet loaded. Views added later are navigated one by one while
 * the region still reports pending navigation. UnhookEvents detaches the collection handler by
 * looking the behavior up under its registration key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    using System.Collections.Specialized;

    using global::Prism.Regions.Behaviors;

    /// <summary>
    /// Makes and tracks region navigation when this region is ready for navigation.
    /// </summary>
    public class NavigateViewsInPendingBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public DependencyObject HostControl { get; set; }

        protected override void OnAttach()
        {
			// Removing before adding keeps the handler attached only once, even if OnAttach runs
			// again.
			Region.Views.CollectionChanged -= OnViewsCollectionChanged;
			Region.Views.CollectionChanged += OnViewsCollectionChanged;

			if (Region.HasViewsPendingNavigation())
            {
                var hostFrameworkElement = this.HostControl as FrameworkElement;

                // A null host or a loaded host falls through and navigates immediately; navigation
                // is deferred only for a host known to be unloaded.
                if (hostFrameworkElement?.IsLoaded == false)
                { // HostControl context is not broadcasted yet. Will wait for Loaded event.
                    hostFrameworkElement.Loaded += OnHostControlLoaded;
                    return;
                }

                Region.AttemptNavigationForRegionViews();
            }
        }

        private void OnHostControlLoaded(object sender, RoutedEventArgs e)
        {
            (this.HostControl as FrameworkElement).Loaded -= OnHostControlLoaded;

			// The region may have been detached from its manager by the time the host loads;
			// navigation is skipped then.
			if(Region.RegionManager != null)
			{
				Region.AttemptNavigationForRegionViews();
			}
           
        }

        private void OnViewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add notifications are handled; removals and resets never trigger navigation.
            if (Region.HasViewsPendingNavigation() && e.Action == NotifyCollectionChangedAction.Add)
            {
                this.NavigatePendingItems(e.NewItems.Cast<object>());
            }
        }

        private void NavigatePendingItems(IEnumerable<object> views)
        {
            if (views == null)
            {
                return;
            }

            foreach (var view in views)
            {
				Region.AttemptNavigationForRegionView(view);
            }
        }

		public static void UnhookEvents(IRegion region)
		{
			var behavior = region?.Behaviors?.FirstOrDefault(x => x.Key == "NavigateViewsInPendingBehavior").Value;

			if (behavior is NavigateViewsInPendingBehavior navigationBehavior)
			{
				region.Views.CollectionChanged -= navigationBehavior.OnViewsCollectionChanged;
			}

		}
	}
}
