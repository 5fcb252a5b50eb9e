/*
 * A Prism module that connects the web host to the desktop shell. During registration it builds
 * the web service layer on the Unity container and registers PartialWebComponent as a dialog. Once
 * initialized, it places MainWebShell in the ShellContent region and logs that loading finished.
 */
using System.Windows;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using Prism.Ioc;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Unity;
using Unity;

namespace CyveZo.Fuse3.WebHost
{
    public class WebHostModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        public WebHostModule(IRegionManager regionManager,
            ICyveZoLogger logger,
            IConfigMan configMan)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _ConfigMan = configMan;
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            IUnityContainer container = containerRegistry.GetContainer();
            // This builds the separate service provider for the web views and registers bridge
            // types in this same container, so it runs in the registration phase.
            container.InitializeWebServices(_ConfigMan, _Logger); //For WebPeer
            containerRegistry.RegisterDialog<PartialWebComponent>("PartialWebComponent");
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(MainWebShell));
            _Logger.Log("WebHostModule loaded successfully", Category.Info);
        }
    }
}
