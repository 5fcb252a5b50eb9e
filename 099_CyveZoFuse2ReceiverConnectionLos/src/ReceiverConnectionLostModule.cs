/*
 * Prism module that wires up the receiver-connection-lost feature. RegisterTypes maps the invoker,
 * the context and the view model interfaces to their implementations, with the connection monitor
 * as a single container-wide instance. OnInitialized then registers the views with their regions
 * and logs the load. The outer shell regions get the main view or the connection-lost view. The
 * two inner regions, including the one the main view exposes, get the specific mismatch, missing,
 * changed and non-compatible receiver views.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Unity;
using CyveZo.Fuse2.ContextClient;

using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.Views;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost
{
    public class ReceiverConnectionLostModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;

        public ReceiverConnectionLostModule(IRegionManager regionManager, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IReceiverConnectionLostInvoker, ReceiverConnectionLostInvoker>();
            containerRegistry.Register<IReceiverConnectionLostContext, ReceiverConnectionLostContext>();

            // The monitor is registered through the Unity container with
            // ContainerControlledLifetimeManager, so every resolution shares one instance. Its
            // subscription flag is therefore the same one the context stops and restarts. The
            // other registrations use Register, which gives a new instance on each resolve.
            containerRegistry.GetContainer().RegisterType(typeof(IReceiverConnectionMonitor), typeof(ReceiverConnectionMonitor), new Unity.Lifetime.ContainerControlledLifetimeManager());

            containerRegistry.Register<IReceiverConnectionLostViewModel, ReceiverConnectionLostViewModel>();
            containerRegistry.Register<ITroubleshootRequestedViewModel, TroubleshootRequestedViewModel>();
            containerRegistry.Register<IReceiverMismatchViewModel, ReceiverMismatchViewModel>();
            containerRegistry.Register<IReceiverSideMismatchViewModel, ReceiverSideMismatchViewModel>();
            containerRegistry.Register<IReceiverConnectionLostContext, ReceiverConnectionLostContext>();
            containerRegistry.Register<IMissingReceiverViewModel, MissingReceiverViewModel>();
            containerRegistry.Register<IReceiverChangedViewModel, ReceiverChangedViewModel>();
            containerRegistry.Register<IReceiverNonCompatibleViewModel, ReceiverNonCompatibleViewModel>();
            containerRegistry.Register<IMismatchingMarieReceiversViewModel, MismatchingMarieReceiversViewModel>();
        }

        /// <summary>
        /// Views are registered here, after this module's types are registered, so the views
        /// created for the regions can have these view models injected.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterViews();
            _Logger.Log("ReceiverConnectionLostModule loaded successfully", Category.Info);
        }

        private void RegisterViews()
        {
            RegisterViewsForExternalRegions();
            RegisterViewsForInternalRegions();
        }

        private void RegisterViewsForExternalRegions()
        {
            // The main view goes into two shell-level regions and the plain connection-lost view
            // into a test region. RegisterViewWithRegion creates each view when its region
            // appears.
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(ReceiverConnectionLostMainView));
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(ReceiverConnectionLostMainView));
            _RegionManager.RegisterViewWithRegion("HITestMainContent", typeof(ReceiverConnectionLostView));
        }

        private void RegisterViewsForInternalRegions()
        {
            // "ReceiverConnectionLostMainContent" is the region declared by
            // ReceiverConnectionLostMainView and named in the context's MainRegionName parameter.
            // ReceiverNonCompatibleView and ReceiverSideMismatchView are registered in both inner
            // regions.
            RegisterConnectionViews("ReceiverConnectionLostMainContent", typeof(ReceiverNonCompatibleView), typeof(ReceiverConnectionLostView),
                typeof(ReceiverMismatchView), typeof(ReceiverSideMismatchView), typeof(TroubleshootRequestedView));
            RegisterConnectionViews("MainConnectionContent", typeof(MissingReceiverView), typeof(ReceiverNonCompatibleView), typeof(ReceiverChangedView),
               typeof(ReceiverSideMismatchView), typeof(MismatchingMarieReceiversView));
        }

        private void RegisterConnectionViews(string regionName, params Type[] viewTypes)
        {
            foreach (var viewType in viewTypes)
            {
                _RegionManager.RegisterViewWithRegion(regionName, viewType);
            }
        }
    }
}
