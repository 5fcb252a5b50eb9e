using Prism.Regions;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Prism.Extension;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
	/// <summary>
    /// Clears inner regions when container is removed(for navigation or other reasons).
    /// </summary>
    public class ClearInnerRegionsBehavior : RegionBehavior
    {
        private ICyveZoLogger _Logger;

        public ClearInnerRegionsBehavior(ICyveZoLogger logger)
        {
            _Logger = logger;
        }

        protected override void OnAttach()
        {
			// Unsubscribing first keeps a repeated attach from adding the handler twice.
			Region.Views.CollectionChanged -= Views_CollectionChanged;
			Region.Views.CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset events usually carry no OldItems and are then ignored by the null check.
            if (e.Action == NotifyCollectionChangedAction.Remove ||
				e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (e.OldItems != null)
                {
                    HandleRemovedItemsRegionsClearing(e.OldItems);
                }
            }
        }

		
		private void HandleRemovedItemsRegionsClearing(IList oldItems)
        {
            foreach (var item in oldItems)
            {
                var regionsContainer = item as IRegionsContainer;
                ClearRegionsInRegionsContainer(regionsContainer);
            }
        }

        private void ClearRegionsInRegionsContainer(IRegionsContainer regionsContainer)
        {
            if (regionsContainer != null)
            {
                // Containers without an attached region manager are skipped.
                var regionManager = RegionManager.GetRegionManager(regionsContainer as DependencyObject);
                if (regionManager != null)
                {
					foreach (var regionName in regionsContainer.Regions)
					{
						_Logger.Log("Attempting to remove all views from region: " + regionName, Category.Info);

						ClearRegion(regionName, regionManager);

					}
                }
            }
        }

		/// <summary>
		/// Prism Revamped does not "Ever" remove regions, even after you tell it to do so.  Removing views just marks them as deactive.
		/// We need to tightly control the views in our regions so we need to empty them.  Othwerwise our modules constantly grow and grow their contents and we have no way to control Exactly what views are in what modules.
		/// So we actually remove the views.  The region is lazy initialized and will be recreated if needed.
		/// </summary>
		/// <param name="regionName"></param>
		/// <param name="regionManager"></param>
		private void ClearRegion(string regionName, IRegionManager regionManager)
        {
			IRegion region = null;
            try
            {
                if (regionManager.Regions.ContainsRegionWithName(regionName))
                {
					region = regionManager.Regions[regionName];
                    if(region.Views.Any())
                        RemoveViewsInRegion(region);
                }

            }
            catch (ArgumentException argumentException)
            {
                _Logger.Log(argumentException.Message, Category.Error);
                return;
            }
            finally
			{
				// Runs whether or not the region existed, so the name is always removed from the
				// manager.
				regionManager.Regions.Remove(regionName);
                if (region != null)
                {
                    region.Views.CollectionChanged -= Views_CollectionChanged;

                    // Each behavior is detached so the removed region's collections no longer call
                    // into them.
                    CyveZoPopulateRegionBehavior.UnhookEvents(region);
                    CyveZoLoadedRegionViewBehavior.UnhookEvents(region);
                    DisposeClosedViewsBehavior.UnhookEvents(region);
                    LazyInitializeBehavior.UnhookEvents(region);
                    NavigateViewsInPendingBehavior.UnhookEvents(region);
                    RegionContextAwareBehavior.UnhookEvents(region);
                    SyncNavigationBehavior.UnhookEvents(region);
                }

			}
            
        }

        private void RemoveViewsInRegion(IRegion region)
        {
            // An AllActiveRegion cannot deactivate views, so all of its views are removed.
            if (region is AllActiveRegion)
                region.RemoveAll();
            else
            {
                // Works on a copy because removing views changes the live collection; the Contains
                // check skips views that are already gone.
                var viewsToRemove = region.Views.ToList();
                foreach (var view in viewsToRemove)
                {
                    if (region.Views.Contains(view))
                    {
                        // Despite the method's name, views reported as kept alive are removed here
                        // and the others are only deactivated.
                        if (!IsKeepAliveView(view))
                            region.Deactivate(view);
                        else
                            region.Remove(view);
                    }
                }
            }
        }

        private bool IsKeepAliveView(object view)
        {
            // Views without IRegionMemberLifetime count as keep-alive.
            var viewKeepAlive = true;
            var iRegionManagerAwareMemberViewModel = view as IRegionMemberLifetime;

            if (iRegionManagerAwareMemberViewModel != null)
                viewKeepAlive = iRegionManagerAwareMemberViewModel.KeepAlive;

            return viewKeepAlive;
        }
    }
}
