/*
 * Sets up the gain adjustment screens as a Prism module. RegisterTypes adds the undo/redo view
 * model and the menu provider to the container and the menu registry. OnInitialized then adds a
 * FineTuning navigation item bound to Navigate and attaches the chart and grid views to their
 * regions. Navigate clears an active settings view and then fills the fitting page from the outer
 * region inward.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.GainAdjustment.ViewModels;
using CyveZo.Fuse2.GainAdjustment.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.GainAdjustment.Support;
using CyveZo.Fuse2.UICommon;


namespace CyveZo.Fuse2.GainAdjustment;

public class GainAdustmentModule : IModule
{
    public const string GAINADJUSTMENT = "1985";
    private readonly IRegionManager _RegionManager;
    private readonly ICyveZoLogger _Logger;
    private readonly IMenuProviderRegistry _MenuProviderRegistry;
    private readonly ISyneNia _SyneNia;
    public GainAdustmentModule(IRegionManager regionManager, ICyveZoLogger logger
        , IMenuProviderRegistry menuProviderRegistry
        , ISyneNia syneNia)
    {
        _RegionManager = regionManager;
        _Logger = logger;
        _MenuProviderRegistry = menuProviderRegistry;
        _SyneNia = syneNia;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<UndoRedoViewModel>();
        containerRegistry.Register<IGainAdjustmentMenuProvider, GainAdjustmentMenuProvider>();
        _MenuProviderRegistry.RegisterProvider<IGainAdjustmentMenuProvider>();
    }
    public void OnInitialized(IContainerProvider containerProvider)
    {

        // Choosing the FineTuning item runs Navigate; the grid view name is passed as the item's
        // target view.
        _SyneNia.SetupNavigationItem("FineTuning", Navigate, GainAdjustmentNames.GainGrid);

        // The same charts view type is attached to three different regions, so each region builds
        // its own instance from the container when it is shown.
        _RegionManager.RegisterViewWithRegion(FittingNames.Charts, typeof(GainChartsView));
        _RegionManager.RegisterViewWithRegion(TextBasedWizardNames.Charts, typeof(GainChartsView));
        _RegionManager.RegisterViewWithRegion(AdvancedFeaturesRegionNames.Charts, typeof(GainChartsView));
        _RegionManager.RegisterViewWithRegion(FittingNames.FittingAdjustments, typeof(GainGridView));
        _Logger.Log("GainAdustmentModule loaded successfully", XPlatform.Logging.Interfaces.Category.InfoBusiness);
    }

    private void Navigate()
    {
        // The settings view is deactivated first, so it does not stay active in the content region
        // while the sections view is navigated there.
        if (_RegionManager.IsCurrentActiveViewInRegion(FittingNames.FittingContent, "SatisfySettingsView"))
        {
            _RegionManager.DeactivateCurrentViewInRegion(FittingNames.FittingContent);
        }

        // Each step pairs a view with a region, going from the whole page down to the charts and
        // adjustments regions.
        _RegionManager.NavigateTo(FittingNames.FittingPageMainContentView).
                    In(FittingNames.FittingWholePage).
                        ThenTo(FittingNames.FittingSectionsView).
                        In(FittingNames.FittingContent).
                            ThenTo(GainAdjustmentNames.GainCharts).
                            In(FittingNames.Charts).
                                ThenTo(GainAdjustmentNames.GainGrid).
                                In(FittingNames.FittingAdjustments);
    }
}
