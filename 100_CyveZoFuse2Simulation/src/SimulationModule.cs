/*
 * Plugs the simulation feature into a Prism application. RegisterTypes maps the invoker, the
 * context and three view-model interfaces to their implementations. OnInitialized, which Prism
 * calls after registration, attaches the feature's views to regions:
 * InitializeFittingFromSessionAllView goes into ShellContent, while CompleteFittingView and
 * SimulationCompletedView go into MainConnectionContent, the region name the simulation context
 * stores as MainRegionName.
 */
using CyveZo.Fuse2.Simulation.ViewModels;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;
using CyveZo.Fuse2.Simulation.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Connection;

namespace CyveZo.Fuse2.Simulation
{
    public class SimulationModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        public SimulationModule(IRegionManager regionManager, ICyveZoLogger logger, IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        /// <summary>
        /// Register creates transient mappings, so every resolve of ISimulationContext, as
        /// SimulationInvoker does, yields a new context.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<ISimulationInvoker, SimulationInvoker>();
            containerRegistry.Register<ISimulationContext, SimulationContext>();
            containerRegistry.Register<ISimulationCompletedViewModel, SimulationCompletedViewModel>();
            containerRegistry.Register<ICompleteFittingViewModel, CompleteFittingViewModel>();
            containerRegistry.Register<IInitializeFittingFromSessionAllViewModel, InitializeFittingFromSessionAllViewModel>();
        }

        /// <summary>
        /// The load message is logged only after every view registration has returned.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterViews();
            _Logger.Log("SimulationModule loaded successfully", XPlatform.Logging.Interfaces.Category.Info);
        }

        private void RegisterViews()
        {
            RegisterViewsForExternalRegions();
            RegisterViewsForInternalRegions();
        }

        private void RegisterViewsForExternalRegions()
        {
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(InitializeFittingFromSessionAllView));
        }

        private void RegisterViewsForInternalRegions()
        {
            RegisterConnectionViews(typeof(CompleteFittingView));
            RegisterConnectionViews(typeof(SimulationCompletedView));
        }

        /// <summary>
        /// Each listed type is registered with MainConnectionContent. RegisterViewWithRegion
        /// creates the view when that region appears, so the region need not exist yet.
        /// </summary>
        private void RegisterConnectionViews(params Type[] viewTypes)
        {
            foreach (var type in viewTypes)
            {
                _RegionManager.RegisterViewWithRegion("MainConnectionContent", type);
            }
        }
    }
} // namespace
