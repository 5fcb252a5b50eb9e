/*
 * Prism module for the text-based wizard. The container injects its dependencies. In RegisterTypes
 * it maps the menu provider interface to its implementation and lists that interface with the menu
 * provider registry. In OnInitialized it attaches the wizard view to the main content region and
 * logs an info message. Prism runs RegisterTypes before OnInitialized, so the provider mapping
 * exists before the view or its menu is used.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.TextBasedWizard.ViewModels;
using CyveZo.Fuse2.TextBasedWizard.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.TextBasedWizard
{
    /// <summary>
    /// Main module class
    /// </summary>
    public class TextBasedWizardModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly IMenuService _MenuService;
        private readonly IStringServiceManager _StringService;

        private readonly ICyveZoLogger _Logger;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        public TextBasedWizardModule(ICyveZoLogger logger, IRegionManager regionManager, IStringServiceManager stringService,
            IMenuService menuService, IMenuProviderRegistry menuProviderRegistry)
        {
            _RegionManager = regionManager;
            _MenuService = menuService;
            _StringService = stringService;
            _Logger = logger;
            _MenuProviderRegistry = menuProviderRegistry;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // For menus
            containerRegistry.Register<ITextBasedWizardMenuProvider, TextBasedWizardMenuProvider>();
            // The container mapping on the line above comes first, so the interface already has an
            // implementation when the registry is given it.
            _MenuProviderRegistry.RegisterProvider<ITextBasedWizardMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // View discovery: Prism adds the wizard view to "MainSystemContent" whenever that
            // region is created, not only when this line runs.
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(TextBasedWizardView));

            _Logger.Log("TextBasedWizardModule loaded successfully", Category.Info);
        }
    }
}
