using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    /// <summary>
    /// Behavior that makes sure the Active Views in the Region are populated based off the Uri on the region.
    /// </summary>
    public class CyveZoPopulateRegionBehavior : global::Prism.Regions.RegionBehavior, global::Prism.Regions.Behaviors.IHostAwareRegionBehavior
    {
        #region IHostAwareRegionBehavior Members

        /// <summary>
        /// Gets or sets the DependencyObject to which this instance of HostAwareRegionBehavior extends.
        /// </summary>
        public DependencyObject? HostControl { get; set; }

        #endregion IHostAwareRegionBehavior Members

        /// <summary>
        /// Kept so that UnhookEvents can remove the exact delegate that was added to the registry.
        /// </summary>
        public EventHandler<global::Prism.Regions.ViewRegisteredEventArgs>? ContentRegisteredEventHandler { get; private set; }

        private CyveZoViewRegistry? _RegionViewRegistry;
        private ICyveZoLogger? _Logger;
        public CyveZoPopulateRegionBehavior(global::Prism.Regions.IRegionViewRegistry viewRegistry, ICyveZoLogger logger)
        {
            // The cast yields null if the registry is not a CyveZoViewRegistry, and the later
            // uses of the registry would then throw.
            _RegionViewRegistry = viewRegistry as CyveZoViewRegistry;
            _Logger = logger;
        }

        /// <summary>
        /// UnhookEvents finds the behavior by this key, so it must match the key the behavior is
        /// registered under.
        /// </summary>
        const string _BehaviorKey = "CyveZoPopulateRegionBehavior";
        protected override void OnAttach()
        {
            Region!.NavigationService.Navigated += OnRegionNavigated;

            //OnViewRegistered is complicated and needed because ViewRegistered sometimes
            //fires before the view is loaded in the region.
            ContentRegisteredEventHandler = new EventHandler<global::Prism.Regions.ViewRegisteredEventArgs>(OnViewRegistered);
            // The registry is shared, so this handler gets registrations for every region until it
            // is unhooked; OnViewRegistered filters them by region name.
            _RegionViewRegistry!.ContentRegistered += ContentRegisteredEventHandler;

            // Deferred to the dispatcher so the host is in the visual tree when the ancestor
            // search runs.
            _ = RunOnUIThread(() =>
            {
                IRegionsContainer? regionContainer = VisualTreeHelpers.FindAncestor<DependencyObject>(HostControl, typeof(IRegionsContainer)) as IRegionsContainer;
                // if the container is populated or we are attached to a view that is not part of the
                // region container whose NotAutoPopulate is true then do not populate the region
                if (regionContainer != null ? !regionContainer.NotAutoPopulate : true)
                {
                    // Regions with no enclosing container always auto-populate.
                    PopulateRegion(Region);
                }
            });
        }

        private void OnViewRegistered(object? sender, global::Prism.Regions.ViewRegisteredEventArgs e)
        {
            void addView()
            {
                var a = e as CyveZoViewRegisteredEventArgs;
                var viewTypeName = a?.ViewType?.Name;
                // A matching registration is added when its type is listed as unnavigated, when
                // the region is all-active, or when the region is still empty.
                if (e.RegionName == Region!.Name && 
                (a?.ViewType?.IsViewTypeInUnNavigated() == true || Region is AllActiveRegion || !Region!.Views.Any()))
                {
                    //nested views occur when we have a view with regions in it. When we declare a region
                    //that should be populated in XAML, constructor injection fires first, followed by XAML
                    //injection. The event listener is destroyed when constructor injection fires, so we 
                    //do not encounter nested views here. But when the view class enumerates unnavigated
                    //views pending population during the constructor injection event, then any nested 
                    //views having namespaces in the ViewsInNamespace catalog for this view class (the one
                    //firing during constructor injection) WILL BE POPULATED for me here.
                    //nested views that are AllActivate should be populated here on the first
                    //pass because that first pass is not the constructor.

                    AddView(e);
                }
                else if (!Region!.Views.Any())
                {
                    //the ViewType is null when we defer the population of a view, and then explicitly call UIProcessor.PopulateRegion
                    //on the view's container.  This results in a second pass that is not guaranteed to fire synchronously with the first pass.
                    //The second pass gives us access to the view and the calls to Region!.Add(view) in AddView() actually
                    //instantiate the view.  This not only makes it much easier to reason through RegionManager issues, but also
                    //provides a mechanism for us to deliberate over whether or not to wait for an asynchronous event.  In this case
                    //the safeway is to not wait for the asynchronous event, but instead to proceed immediately to the second pass.
                    //Nested controls with NotAutoPopulate means that parent controls will take action to run PopulateRegion on the 
                    //nested controls and that will fire this logic and populate the single active region.
                    IRegionsContainer? regionContainer = null;
                    // A registration for another region, or for a non-empty single-active region,
                    // only gets here when the region is empty; the container's NotAutoPopulate
                    // flag then decides whether to add.
                    regionContainer = VisualTreeHelpers.FindAncestor<DependencyObject>(HostControl, typeof(IRegionsContainer)) as IRegionsContainer;
                    // if the container is populated or we are attached to a view that is not part of the
                    // region container whose NotAutoPopulate is true then do not populate the region
                    if (regionContainer != null ? !regionContainer.NotAutoPopulate : true)
                    {
                        //BUG 88153, we need the ViewType on the ViewRegisteredEventArgs, and this occurs on the
                        //second pass through, after we have closed a dialog and are populating the main window.
                        AddView(e.GetView());
                    }
                }
            };
            // Fire-and-forget, so views are added after the registration call returns, in
            // dispatcher order.
            _ = RunOnUIThread(addView);
        }

        /// <summary>
        /// Skips creating the view when one of the same type is already in the region; a null view
        /// is then passed on.
        /// </summary>
        private void AddView(global::Prism.Regions.ViewRegisteredEventArgs e)
        {
            object? view = null;
            var orv = e as CyveZoViewRegisteredEventArgs;
            //only do this when the view is not already in the region's view collection.
            if (!Region!.Views.Any(x => x.GetType().Equals(orv?.ViewType)))
            {
                //BUG 87350 it's possible that we're already opening a window when the second phrase of ViewRegistration is called
                //so that we should not open a new window at the second time
                view = e.GetView();
            }
            // A null view means the type is already in the region, so nothing is added.
            if (view != null)
            {
                AddView(view);
            }
        }

        /// <summary>
        /// BeginInvoke queues the action even when called on the UI thread, so it never runs
        /// inline.
        /// </summary>
        private async Task RunOnUIThread(Action action) => await Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);

        private void AddView(object? view)
        {
            // Nested regions are populated right after the add, because views with their own
            // regions are IRegionsContainers.
            _Logger!.Log($"Adding {view!.GetType().Name} to {Region!.Name}", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            Region!.Add(view);
            PopulateViewRegions(view);
        }

        /// <summary>
        /// Finds the navigated container: the first active FrameworkElement, or else a view whose
        /// type name equals the navigation URI.
        /// </summary>
        private void OnRegionNavigated(object? sender, global::Prism.Regions.RegionNavigationEventArgs e)
        {
            //On navigate, check to see if the current view is a IRegionsContainer
            var container = Region!.ActiveViews.OfType<FrameworkElement>().FirstOrDefault() as IRegionsContainer ??
                Region!.Views.FirstOrDefault(x => x.GetType().Name == e.Uri.OriginalString) as IRegionsContainer;
            // A container that is already populated is skipped; otherwise its regions are filled
            // when it next loads.
            if (container != null && !container.IsPopulated)
            {
                //if the view has not been loaded. Then subscribe to the Load event.
                //The Load event will then check to see if there are regions in the view that
                //need to be populated.
                (container as FrameworkElement).Loaded += OnViewLoaded;
            }
        }

        /// <summary>
        /// Unsubscribes first so that later Loaded events, such as after re-parenting, do not
        /// populate again.
        /// </summary>
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            //when the view loads, check to see if the is a region in the view that needs to be
            //populated
            (sender as FrameworkElement).Loaded -= OnViewLoaded;
            PopulateViewRegions(sender);
        }

        /// <summary>
        /// Only regions already registered with the view's region manager are filled; names that
        /// are not yet created are skipped silently.
        /// </summary>
        private void PopulateViewRegions(object? view)
        {
            var time = DateTime.Now;
            var viewsContainer = view as IRegionsContainer;
            if (viewsContainer != null)
            {
                var regionManager = global::Prism.Regions.RegionManager.GetRegionManager(viewsContainer as DependencyObject);

                if (regionManager != null)
                {
                    foreach (var regionName in viewsContainer.Regions)
                    {
                        // Each region has its own try, so one failing region is logged and the
                        // rest are still populated.
                        try
                        {
                            if (regionManager.Regions.ContainsRegionWithName(regionName))
                            {
                                var region = regionManager.Regions[regionName];

                                // we can delay the population of a region because it exists 
                                // somewhere inside the view currently being navigated. For example, 
                                // the CaptureImage view has regions in it and those 
                                // regions are injected by its children. When NotAutoPopulate 
                                // is true for a view, like AnimatedPlotView, then PopulateRegion
                                // must be run on the child view to inject its views into the region
                                // intended for child views
                                if (viewsContainer.NotAutoPopulate && region is global::Prism.Regions.SingleActiveRegion)
                                {
                                    // Single-active regions of NotAutoPopulate containers are left
                                    // for the parent to populate; all-active regions are still
                                    // filled.
                                    continue;
                                }

                                //Once we find the region, we will ask the registry for registered views for
                                //a particular region, create an instance of those views, add them to that region,
                                //and set that view as the active view for that region.
                                PopulateRegion(region);
                            }
                        }
                        catch(Exception ex)
                        {
                            _Logger.Log($"Region '{regionName}' was not populated:  {ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Warn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any region that is not all-active is treated as single-active.
        /// </summary>
        private void PopulateRegion(global::Prism.Regions.IRegion region)
        {
            var time = DateTime.Now;
            if (region is global::Prism.Regions.AllActiveRegion)
            {
                PopulateViewsOfAllActiveRegion(region);
                LogPopulationTime(time, region);
            }
            else //SingleActiveRegion
            {
                PopulateViewsOfSingleActiveRegion(region);
                LogPopulationTime(time, region);
            }
        }

        private void LogPopulationTime(DateTime time, global::Prism.Regions.IRegion region)
        {
            var timespan = DateTime.Now.Subtract(time);
            // The text joins whole and total milliseconds, so 1.25 s is logged as "1.25.1250"; it
            // is not a real decimal.
            _Logger!.Log($"Populating Region {region.Name} took {timespan.TotalSeconds}.{timespan.TotalMilliseconds} Seconds", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
        }

        /// <summary>
        /// Does nothing if the region already has a view, so repeat calls do not stack views.
        /// </summary>
        private void PopulateViewsOfSingleActiveRegion(global::Prism.Regions.IRegion region)
        {
            if (!region.Views.Any())
            {
                //how many registered views are for this region?
                var viewTypeForRegion = _RegionViewRegistry!.GetContentTypes(region.Name)?.FirstOrDefault();
                //stop abusing logic that says only a "single region" active based upon region type
                //match registered type if we can...
                if (viewTypeForRegion != null)
                {
                    //create an instance of the view type
                    var viewInstanceForRegion = _RegionViewRegistry.GetRegionViewByName(region.Name, viewTypeForRegion.Name);

                    if (viewInstanceForRegion != null)
                    {
                        //Create an instance of the view and add it to the region.
                        _Logger.Log($"Adding {viewInstanceForRegion.GetType().Name} to {region.Name}", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                        region.Add(viewInstanceForRegion);
                        // If the first registered type yields no instance, nothing is added, and
                        // the single-item fallback is not tried.
                        return;  //no reason to carry on!
                    }
                    
                }
                //otherwise, only one is allowed!
                else if (_RegionViewRegistry!.GetRegionRegisteredItemsCount(region.Name) == 1)
                {
                    var viewInstanceForRegion = _RegionViewRegistry.GetContents(region.Name)?.FirstOrDefault();

                    if (viewInstanceForRegion != null)
                    {
                        //Create an instance of the view and add it to the region.
                        _Logger.Log($"Adding {viewInstanceForRegion.GetType().Name} to {region.Name}", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                        region.Add(viewInstanceForRegion);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Adds every registered type that is not yet in the region, so repeat calls do not add
        /// duplicates of the same type.
        /// </summary>
        private void PopulateViewsOfAllActiveRegion(global::Prism.Regions.IRegion region)
        {
            try
            {
                //how many registered views are for this region?
                var viewTypesForRegion = _RegionViewRegistry!.GetContentTypes(region.Name);

                //get existing types in region and exclude those types
                var viewTypesInRegion = region.Views.Select(x => x.GetType());

                //Retrieve all instances of registered views excluding views already in the region.
                var views = _RegionViewRegistry.GetContents(region.Name, viewTypesForRegion.Except(viewTypesInRegion));

                //add the views to the region
                if (views.Any())
                {
                    foreach (var view in views)
                    {
                        _Logger!.Log($"Adding {view.GetType().Name} to {region.Name}", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                        region.Add(view);
                    }
                    // Activates the region's first view, which may be one that was there before
                    // this pass, not a newly added one.
                    region.Activate(region.Views.First());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes both handlers that OnAttach added, so the shared registry stops holding a
        /// reference to this behavior.
        /// </summary>
        public static void UnhookEvents(global::Prism.Regions.IRegion region)
        {
            // Synchronous, safe access
            var behavior = region?.Behaviors?
                                  .FirstOrDefault(x => x.Key == _BehaviorKey)
                                  .Value as CyveZoPopulateRegionBehavior;

            if (behavior != null)
            {
                region!.NavigationService.Navigated -= behavior.OnRegionNavigated;
                if (behavior.ContentRegisteredEventHandler != null)
                {
                    behavior._RegionViewRegistry!.ContentRegistered -= behavior.ContentRegisteredEventHandler;
                    behavior.ContentRegisteredEventHandler = null;
                }
            }
        }
    }
}
