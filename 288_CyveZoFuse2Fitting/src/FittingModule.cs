/*
 * Plugs the fitting screens into a Prism shell. RegisterTypes makes the dialogs and the fitting
 * menu provider resolvable. OnInitialized attaches views to named regions, so Prism builds the
 * nested chain MainContent → FittingWholePage → FittingContent → the chart and adjustment regions,
 * and hands Navigate to the navigation setup under "Fitting". Navigate walks the same chain from
 * the outside in, because an inner region exists only once the view that hosts it is shown.
 */
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Fitting.Views;
using CyveZo.Fuse2.FittingInfrastructure.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Fitting
{
    public class FittingModule : IModule
    {
        /// <summary>
        /// These are set once by the constructor from the container and are then shared by
        /// RegisterTypes, OnInitialized and Navigate.
        /// </summary>
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly ISyneNia _SyneNia;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IConfigMan _ConfigMan;

        public FittingModule(
            IRegionManager regionManager,
            ICyveZoLogger logger,
            ISyneNia syneNia,
            IConfigMan configMan,
            IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _SyneNia = syneNia;
            _ConfigMan = configMan;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        /// <summary>
        /// Used for translations to find section "Headers.FittingHeader".
        /// </summary>
        public static readonly string FittingHeader = "2960";

        /// <inheritdoc/>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The recalculate dialogs that the fitting rule screens (304's among them) open by name.
            containerRegistry.RegisterDialog<FittingRuleParameterRecalculateView>(nameof(FittingRuleParameterRecalculateView));
            containerRegistry.RegisterDialog<FittingRuleResetRecalculateView>(nameof(FittingRuleResetRecalculateView));
            // The custom target rule dialog the fitting menu opens, and the new-rule dialog it opens.
            containerRegistry.RegisterDialog<FittingCustomTargetRuleView>(nameof(FittingCustomTargetRuleView));
            containerRegistry.RegisterDialog<NewCustomRuleView>(nameof(NewCustomRuleView));

            // The interface is mapped in the container before the registry is given it, so a
            // lookup of IFittingMenuProvider yields FittingMenuProvider.
            containerRegistry.Register<IFittingMenuProvider, FittingMenuProvider>();
            _MenuProviderRegistry.RegisterProvider<IFittingMenuProvider>();
        }

        /// <inheritdoc/>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each view is created when its region appears, and each view declares the next
            // region. These three lines therefore produce FittingPage, then FittingPageMainContent
            // inside it, then FittingSectionsView.
            _RegionManager.RegisterViewWithRegion("MainContent", typeof(FittingPage));
            _RegionManager.RegisterViewWithRegion("FittingWholePage", typeof(FittingPageMainContent));
            _RegionManager.RegisterViewWithRegion("FittingContent", typeof(FittingSectionsView));

            // The footer view is registered only after the task named InitializeConfigMan ends,
            // since the flag comes from configuration. ContinueWith without options also runs when
            // that task faulted or was cancelled.
            JALLERIXBackgroundService.GetTask("InitializeConfigMan").ContinueWith(task =>
            {
                if (_ConfigMan.IsRftServiceEnabled())
                {
                    _RegionManager.RegisterViewWithRegion("FittingFooterContent", typeof(IndicateRFTView));  
                }
            });

            // The same view type is attached to two regions, so it appears in whichever of them
            // gets created.
            _RegionManager.RegisterViewWithRegion("ExpressFitWholePage", typeof(DialogImportThresholds));
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(DialogImportThresholds));

            _SyneNia.SetupNavigationItem(
                "Fitting",
                Navigate,
                "FittingPage");

            _Logger.Log($"{nameof(FittingModule)} loaded successfully", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
        }

        private void Navigate()
        {
            // If MainContent already exists, only the two outer views are navigated. Otherwise all
            // five regions are navigated, outer to inner, since each is hosted by a view navigated
            // before it.
            if (_RegionManager.Regions.ContainsRegionWithName("MainContent"))
            {
                _RegionManager.NavigateToViewInRegion(nameof(FittingPage), "MainContent");
                _RegionManager.NavigateToViewInRegion(nameof(FittingPageMainContent), "FittingWholePage");
            }
            else
            {
                _RegionManager.NavigateToViewInRegion(nameof(FittingPage), "MainContent");
                _RegionManager.NavigateToViewInRegion(nameof(FittingPageMainContent), "FittingWholePage"); 
                _RegionManager.NavigateToViewInRegion(nameof(FittingSectionsView), "FittingContent");
                _RegionManager.NavigateToViewInRegion(FittingNames.GainChartsView, "ChartsContent");
                _RegionManager.NavigateToViewInRegion(FittingNames.GainGrid, "FittingAdjustments");
            }
        }
    }
}
