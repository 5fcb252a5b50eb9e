/*
 * Prism module that wires up the reconfiguration feature. RegisterTypes maps each interface to its
 * implementation: the context, invoker, menu provider, layout and view models. OnInitialized then
 * places the views into regions and registers the menu provider with the registry. The child views
 * all go into ReconfigurationMainContent, the region ReconfigurationContext passes as
 * MainRegionName and ReconfigurationMainView exposes. The container resolves the view models when
 * the views are created.
 */
using System;
using System.Windows.Controls;

using CyveZo.Fuse2.Reconfiguration.States;
using CyveZo.Fuse2.Reconfiguration.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.Reconfiguration.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using CyveZo.Fuse2.ContextClient;

namespace CyveZo.Fuse2.Reconfiguration
{
    public class ReconfigurationModule : IModule
    {
        public ReconfigurationModule(IRegionManager regionManager,
                              ICyveZoLogger logger,
                              IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register is Prism's transient registration, so each resolve builds a new instance. A
            // reconfiguration started from the menu therefore gets a fresh context and Parameters.
            containerRegistry.Register<IReconfigurationContext, ReconfigurationContext>();

            containerRegistry.Register<IReconfigureSelectionViewModel, ReconfigureSelectionViewModel>();
            containerRegistry.Register<IPhysicalPropertiesViewModel, PhysicalPropertiesViewModel>();

            containerRegistry.Register<IDFSCalibrationViewModel, DFSCalibrationViewModel>();

            containerRegistry.Register<IReconfigureViewModel, ReconfigureViewModel>();
            containerRegistry.Register<IReconfigurationFailedViewModel, ReconfigurationFailedViewModel>();

            // Register the layout manager
            containerRegistry.Register<IReconfigurationLayout, ReconfigurationLayout>();

            containerRegistry.Register<IReconfigurationInvoker, ReconfigurationInvoker>();

            containerRegistry.Register<IReconfigurationMenuProvider, ReconfigurationMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Views are registered before the menu provider, so the regions already know their
            // views by the time the Reconfigure item can trigger navigation.
            RegisterViews();

            RegisterMenuProvider();

            _Logger.Log("ReconfigurationModule loaded successfully");
        }

        private void RegisterViews()
        {
            // Register the main view in the application's content region
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(ReconfigurationMainView));
            // ReconfigurationMainView goes into both ShellContent and MainSystemContent.
            // DFSCalibrationView is also added to MainSystemContent, matching the two regions that
            // OnCalibrationRequested navigates into.
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(ReconfigurationMainView));
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(DFSCalibrationView));

            // DFSCalibrationView appears here as well, so it is registered under both
            // MainSystemContent and ReconfigurationMainContent.
            RegisterChildViews(
                typeof(ReconfigureSelectionView),
                typeof(PhysicalPropertiesView),
                typeof(ReconfigureView),
                typeof(DFSCalibrationView),
                typeof(ReconfigurationFailedView)
            );
        }

        private void RegisterChildViews(params Type[] viewTypes)
        {
            foreach (var viewType in viewTypes)
            {
                // Each type passed in is registered with the same region, in argument order.
                _RegionManager.RegisterViewWithRegion("ReconfigurationMainContent", viewType);
            }
        }

        private void RegisterMenuProvider()
        {
            _MenuProviderRegistry.RegisterProvider<IReconfigurationMenuProvider>();
        }

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
    }
}
