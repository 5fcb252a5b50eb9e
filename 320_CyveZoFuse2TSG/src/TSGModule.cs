/*
 * Registers the TSG feature with Prism and then wires its views into regions. RegisterTypes adds
 * the menu provider, a dialog and two navigable views. OnInitialized maps views to regions and
 * adds a "TSG" navigation item whose callback runs a two-step navigation.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.TSG.ViewModels;
using CyveZo.Fuse2.TSG.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.TSG;

public class TSGModule : IModule
{
    private readonly IRegionManager _RegionManager;
    private readonly ICyveZoLogger _Logger;
    private readonly IMenuProviderRegistry _MenuProviderRegistry;
    private readonly ISyneNia _SyneNia;

    public TSGModule(IRegionManager regionManager, ICyveZoLogger logger, IMenuProviderRegistry menuProviderRegistry, ISyneNia syneNia)
    {
        _RegionManager = regionManager;
        _Logger = logger;
        _MenuProviderRegistry = menuProviderRegistry;
        _SyneNia = syneNia;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<ITSGMenuProvider, TSGMenuProvider>();
        // The registry is given the interface, which works only because the line above maps
        // ITSGMenuProvider to its implementation.
        _MenuProviderRegistry.RegisterProvider<ITSGMenuProvider>();
        containerRegistry.RegisterDialog<TSGLinkDialog>("TSGLinkDialog");
        // The two views the module and its menu navigate to by name.
        containerRegistry.RegisterForNavigation<TSGMainView>();
        containerRegistry.RegisterForNavigation<TSGView>();
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // These region-to-view mappings place each view automatically whenever its named region
        // appears, including the nested regions inside TSGMainView.
        _ = _RegionManager.RegisterViewWithRegion("AdvancedFeaturesContent", typeof(TSGMainView));
        _ = _RegionManager.RegisterViewWithRegion("TSGChartsRegion", typeof(TSGChartsView));
        _ = _RegionManager.RegisterViewWithRegion("TSGAdjustmentsRegion", typeof(TSGView));

        _SyneNia.SetupNavigationItem("TSG", NavigateToTSG, "AdvancedFeaturesPage");
        _Logger.Log("TSGModule loaded successfully", Category.Info);
    }

    private void NavigateToTSG()
    {
        // Navigates in two steps: first AdvancedFeaturesPage into MainContent, then TSGMainView
        // into AdvancedFeaturesContent, the region it is mapped to in OnInitialized.
        _RegionManager.NavigateTo("AdvancedFeaturesPage")
            .In("MainContent")
            .ThenTo(nameof(TSGMainView))
            .In("AdvancedFeaturesContent");
    }
}
