/*
 * Plugs the sandbox into the shell as a Prism module. Once initialized, it puts SandboxView into
 * the ShellContent region. Then, for each of three demo areas (panels, charts, components), it
 * registers a parent view in SandboxNavigationContentRegion and a demo view in the sub-region that
 * parent lists in its Regions, so the views nest three levels deep. Each area also gets two
 * navigation items whose callbacks run later, through Navigate or SubNavigate, against the
 * injected region manager.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Sandbox.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using XPlatformLogger = CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Sandbox
{
  public class SandboxModule : IModule
  {
    private readonly IRegionManager _RegionManager;
    private readonly ISyneNia _SyneNia;
    private readonly ICyveZoLogger _Logger;

    public SandboxModule(
      IRegionManager regionManager,
      ISyneNia syneNia,
      ICyveZoLogger logger)
    {
      _RegionManager = regionManager;
      _SyneNia = syneNia;
      _Logger = logger;
    }

    /// <summary>
    /// Registers nothing with the container; all of this module's wiring happens in OnInitialized.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
      if (_RegionManager != null)
      {
        _RegionManager.RegisterViewWithRegion("ShellContent", typeof(SandboxView));
      }

      // Each helper pairs a parent view with one child demo view; a null region manager or SyneNia
      // skips only its own half of that helper's work.
      RegisterPanelViews();
      RegisterChartViews();
      RegisterComponentViews();

      _Logger.Log("SandboxModule loaded successfully", XPlatformLogger.Category.Info);
    }

    private void RegisterPanelViews()
    {
      if (_RegionManager != null)
      {
        _RegionManager.RegisterViewWithRegion("SandboxNavigationContentRegion", typeof(Views.Panels.PanelsView));
        _RegionManager.RegisterViewWithRegion("SandboxPanelsNavigationContentRegion", typeof(Views.Panels.MaterialGridLiveDemoView));
      }

      if (_SyneNia != null)
      {
        string prevViewName = nameof(Views.Panels.PanelsView);
        // The lambda captures the local view name and runs only when the item is used, not during
        // initialization.
        _SyneNia.SetupNavigationItem("Panels", () => Navigate(prevViewName, "SandboxNavigationContentRegion"), prevViewName);

        string viewName = nameof(Views.Panels.MaterialGridLiveDemoView);
        // Choosing the child item first navigates PanelsView, which lists
        // SandboxPanelsNavigationContentRegion, into the outer region, and only then puts
        // MaterialGridLiveDemoView into that sub-region.
        _SyneNia.SetupNavigationItem("MaterialGrid", () => SubNavigate(prevViewName, viewName, "SandboxPanelsNavigationContentRegion"), viewName);
      }
    }

    private void RegisterChartViews()
    {
      if (_RegionManager != null)
      {
        _RegionManager.RegisterViewWithRegion("SandboxNavigationContentRegion", typeof(Views.Charts.ChartsView));
        _RegionManager.RegisterViewWithRegion("SandboxChartsNavigationContentRegion", typeof(Views.Charts.AudiogamLiveDemoView));
      }

      if (_SyneNia != null)
      {
        string prevViewName = nameof(Views.Charts.ChartsView);
        _SyneNia.SetupNavigationItem("Charts", () => Navigate(prevViewName, "SandboxNavigationContentRegion"), prevViewName);

        string viewName = nameof(Views.Charts.AudiogamLiveDemoView);
        _SyneNia.SetupNavigationItem("Audiogram", () => SubNavigate(prevViewName, viewName, "SandboxChartsNavigationContentRegion"), viewName);
      }
    }

    private void RegisterComponentViews()
    {
      if (_RegionManager != null)
      {
        _RegionManager.RegisterViewWithRegion("SandboxNavigationContentRegion", typeof(Views.Components.ComponentsView));
        _RegionManager.RegisterViewWithRegion("SandboxComponentsNavigationContentRegion", typeof(Views.Components.ComponentsDemoView));
      }

      if (_SyneNia != null)
      {
        string prevViewName = nameof(Views.Components.ComponentsView);
        _SyneNia.SetupNavigationItem("Components", () => Navigate(prevViewName, "SandboxNavigationContentRegion"), prevViewName);

        string viewName = nameof(Views.Components.ComponentsDemoView);
        _SyneNia.SetupNavigationItem("ComponentList", () => SubNavigate(prevViewName, viewName, "SandboxComponentsNavigationContentRegion"), viewName);
      }
    }

    private void Navigate(string viewName, string regionName, NavigationParameters parameters = null)
    {
      // Every call in this module passes no parameters, so the query string is empty and the
      // target is just the view name, e.g. "ChartsView"; with parameters, their string form is
      // appended to the name.
      string queryString = parameters is null ? string.Empty : parameters.ToString();
      _RegionManager?.NavigateTo(viewName + queryString).In(regionName, parameters);
    }

    private void SubNavigate(string parentViewName, string viewName, string regionName, NavigationParameters parameters = null)
    {
      string queryString = parameters is null ? string.Empty : parameters.ToString();
      // The parent always goes into SandboxNavigationContentRegion and only then the child into
      // regionName; the same parameters and query string are applied to both steps.
      _RegionManager?.NavigateTo(parentViewName + queryString)
        .In("SandboxNavigationContentRegion", parameters)
        .ThenTo(viewName + queryString)
        .In(regionName, parameters);
    }
  }
}
