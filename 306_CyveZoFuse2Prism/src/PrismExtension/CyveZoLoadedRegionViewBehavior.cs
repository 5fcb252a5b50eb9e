using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    /// <summary>
    /// Fires an event back to the view configured with the current region name when views have loaded for a region.  View's that subscribe to the
    /// RegionsLoaded event need to expose the region in the XAML.  Only one view should implement RegionsLoaded per host unless the RegionsLoaded
    /// view hierarchy was separate 
    /// </summary>
    public class CyveZoLoadedRegionViewBehavior : global::Prism.Regions.RegionBehavior, global::Prism.Regions.Behaviors.IHostAwareRegionBehavior
    {
        #region IHostAwareRegionBehavior Members

        /// <summary>
        /// UnhookEvents finds the behavior by this key, so it must match the key the behavior is
        /// registered under.
        /// </summary>
        private static string _BehaviorKey = "CyveZoLoadedRegionViewBehavior";

        /// <summary>
        /// Event Handler for Regions collection being updated
        /// </summary>
        public NotifyCollectionChangedEventHandler? RegionsCollectionChangedEventHandler { get; private set; }

        /// <summary>
        /// Gets or sets the DependencyObject to which this instance of HostAwareRegionBehavior extends.
        /// </summary>
        public DependencyObject? HostControl { get; set; }

        /// <summary>
        /// List of potential regions to expect for the <see cref="View"/>
        /// </summary>
        public IList<string>? Regions { get; private set; }

        /// <summary>
        /// View container that holds a list of regions.
        /// </summary>
        public IRegionsContainerLoaded? View { get; private set; }

        /// <summary>
        /// The container's DataContext, read once in OnAttach; a DataContext set later is not
        /// picked up.
        /// </summary>
        public IRegionsContainerLoaded? DataContext { get; private set; }

        #endregion IHostAwareRegionBehavior Members

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        public CyveZoLoadedRegionViewBehavior(IRegionManager regionManager, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            _Logger = logger;
        }

        protected override void OnAttach()
        {
            //need region to be valid
            if (Region != null)
            {
                // Searches upward from the host control for a container that declares the expected
                // regions.
                var regionContainer = VisualTreeHelpers.FindAncestor<DependencyObject>(HostControl, typeof(IRegionsContainer)) as IRegionsContainer;

                if (regionContainer != null)
                {
                    //Get the list of regions requested on the behavior
                    Regions = regionContainer.Regions;

                    //get FrameworkElement as the view is injected either on FrameworkElement or DataContext
                    View = regionContainer as IRegionsContainerLoaded;
                    // Either the view or its DataContext, or both, can receive the loaded
                    // notifications.
                    DataContext = (regionContainer as FrameworkElement)?.DataContext as IRegionsContainerLoaded;

                    // only attach if the container is part of the view or its DataContext
                    // if neither exist, then this container is not part of this behavior's context
                    // and the container is a sub-region in another view somewhere else
                    if (View != null || DataContext != null)
                    {
                        // did I use the behavior attached property on the correct region
                        if (Regions.Contains(Region!.Name))
                        {
                            // whenever a view is loaded, check to see if all the regions in the behavior's regions
                            // list are loaded, if yes, then fire the action
                            RegionsCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Views_CollectionChanged);
                            // Hooked only on regions named in the container's list; other regions
                            // never report to it.
                            Region!.Views.CollectionChanged += RegionsCollectionChangedEventHandler;
                        }
                    }
                }
            }
        }

        private void Views_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change that adds views counts as this region being loaded, so a second add
            // raises RegionLoaded again.
            if (e.NewItems != null)
            {
                OnRegionsContainerLoaded();
            }

            //Unhook the event because it is not required anymore after OnRegionsContainerLoaded is invoked.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A Reset stops this region's reporting for good; re-attaching is the only way to
                // resume it.
                Region!.Views.CollectionChanged -= RegionsCollectionChangedEventHandler;
            }
        }

        // check if all regions exist so the event can be fired
        // needs to be called when each region is loaded
        private void OnRegionsContainerLoaded()
        {
            OnRegionsContainerLoaded(View);
            OnRegionsContainerLoaded(DataContext);
        }

        /// <summary>
        /// The region is marked true and never set back to false here, so once a region is marked
        /// it stays loaded even if its views are removed.
        /// </summary>
        private void OnRegionsContainerLoaded(IRegionsContainerLoaded? regionLoaded)
        {
            //invoke RegionLoaded with the status for the current region
            //regionLoaded is for both View and its DataContext 
            if (regionLoaded?.RegionsLoaded != null)
            {
                if (regionLoaded.RegionsLoaded.ContainsKey(Region!.Name))
                {
                    regionLoaded.RegionsLoaded[Region!.Name] = true;    //Update the status if loaded
                }
                else
                {
                    regionLoaded.RegionsLoaded.Add(Region!.Name, true); //Add it if the Dictionary does not have the current region
                }

                //invoked when a region view population completed or a nested region view population completed (also the same method)
                //so that the client view can fill region view (for example, rearranging the position of the added view)
                regionLoaded.RegionLoaded?.Invoke(Region!.Name);

                //Invoke once to see if all the regions are populated on demand
                OnRegionsContainerLoadedComplete(regionLoaded);
            }
        }

        /// <summary>
        /// Completion needs the same count and every listed region present and true. For example,
        /// with Regions {A,B} and a dictionary {A:true,B:true} it fires; with {A:true,C:true} it
        /// does not, because B is missing.
        /// </summary>
        private void OnRegionsContainerLoadedComplete(IRegionsContainerLoaded? regionLoaded)
        {
            //if number of regions in RegionsLoaded dictionary is the same as the number of regions in Regions
            if (regionLoaded?.RegionsLoaded != null &&
                Regions!.Count == regionLoaded.RegionsLoaded.Count)
            {
                //make sure all regions have loaded
                var regionsLoaded = true;

                // Since every behavior instance on the container runs this check,
                // RegionLoadedCompleted can fire once for each region that loads after the set is
                // complete.
                foreach (var region in Regions!)
                {
                    //no reason to continue if we found a region that is not loaded
                    if (regionLoaded.RegionsLoaded.ContainsKey(region))
                    {
                        regionsLoaded = regionsLoaded && regionLoaded.RegionsLoaded[region];
                    }
                    else
                    {
                        regionsLoaded = false;
                        break;
                    }
                }

                if (regionsLoaded)
                {
                    regionLoaded.RegionLoadedCompleted?.Invoke();
                }
            }
        }

        public static void UnhookEvents(global::Prism.Regions.IRegion region)
        {
            // Synchronous, safe access
            var behavior = region?.Behaviors?
                                  .FirstOrDefault(x => x.Key == _BehaviorKey)
                                  .Value as CyveZoLoadedRegionViewBehavior;

            // Clearing the handler makes a repeated unhook call do nothing.
            if (behavior != null && behavior.RegionsCollectionChangedEventHandler != null)
            {
                region!.Views.CollectionChanged -= behavior.RegionsCollectionChangedEventHandler;
                behavior.RegionsCollectionChangedEventHandler = null;
            }
        }
    }
}
