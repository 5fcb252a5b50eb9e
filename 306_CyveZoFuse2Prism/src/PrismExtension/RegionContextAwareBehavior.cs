/*
 * Copies the region's Context object onto each view in the region and onto that view's
 * DataContext, through a public property named "RegionContext" found by reflection. This happens
 * when views are added to the region, and again for every current view when the region's Context
 * property changes. Each assignment runs synchronously on the application dispatcher. UnhookEvents
 * finds the behavior registered under its key on a region and detaches both handlers.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    public class RegionContextAwareBehavior : global::Prism.Regions.RegionBehavior
    {
        private CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;

        public RegionContextAwareBehavior(ICyveZoLogger logger) 
        {
            _Logger = logger;
        }

        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += OnViewCollectionChanged;
            Region.PropertyChanged += OnRegionPropertyChanged;
        }

        private void OnRegionPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change of the Context property triggers a new copy; other property changes
            // are ignored.
            if (e.PropertyName.Equals("Context", StringComparison.Ordinal))
            {
                foreach (var view in Region.Views)
                {
                    TrySetRegionContextOn(view);
                    TrySetRegionContextOn((view as FrameworkElement)?.DataContext);                    
                }
            }
        }

        private void OnViewCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled, so items brought in by Replace or Reset get no context
            // here.
            if (e.Action.Equals(NotifyCollectionChangedAction.Add))
            {
                foreach (var item in e.NewItems)
                {
                    TrySetRegionContextOn(item);
                    TrySetRegionContextOn((item as FrameworkElement)?.DataContext);
                }
            }           
        }

        private void TrySetRegionContextOn(object? obj)
        {
            //run on the UI thread because if view is not registered with the region context,
            //the view was not be drawn at the time of adding view. Therefore, it is required to invoke the
            //action on the UI thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                var objType = obj?.GetType();
                // A null object, or one without a RegionContext property, is left untouched.
                var prop = objType?.GetProperty("RegionContext");
                if (prop != null)
                {
                    var type = Region.Context?.GetType();
                    // A null Context sets nothing, so views keep their previous value. A Context
                    // of type Customer, for example, is set on a property typed object or
                    // Customer, but not on one typed string.
                    if (type != null && prop.PropertyType.IsAssignableFrom(type))
                    {
                        _Logger.Log($"Attempting to set {prop.Name} on {objType.Name}", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                        prop?.SetValue(obj, Region.Context);
                    }
                }
            });
        }

        //Static because the behaviors are a singleton.
        public static void UnhookEvents(global::Prism.Regions.IRegion region)
        {
            // Synchronous, safe, and serves its purpose
            var behavior = region?.Behaviors?
                                  .FirstOrDefault(x => x.Key == "RegionContextAwareBehavior")
                                  .Value as RegionContextAwareBehavior;

            if (behavior != null)
            {
                // The lookup key must match the behavior's registration name, or nothing is
                // unhooked.
                region!.Views.CollectionChanged -= behavior!.OnViewCollectionChanged;
                ((INotifyPropertyChanged)region).PropertyChanged -= behavior.OnRegionPropertyChanged;
            }
        }
    }
}
