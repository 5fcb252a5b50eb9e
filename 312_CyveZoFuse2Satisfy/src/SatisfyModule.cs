/*
 * Registers the Satisfy menu provider and the deactivate dialog with the container. Once a
 * background framework-initialization task completes, it switches to the UI dispatcher to add a
 * navigation item and attach the settings view and slider to their regions. The navigation item
 * leads first to the whole-page fitting layout and then to the settings view inside it.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Satisfy.ViewModels;
using CyveZo.Fuse2.Satisfy.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Windows;




namespace CyveZo.Fuse2.Satisfy
{
    public class SatisfyModule : IModule
    {
		private readonly IRegionManager _RegionManager;
		private readonly ICyveZoLogger _Logger;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
		private readonly ISyneNia _SyneNia;



        public SatisfyModule(IRegionManager regionManager,
            ICyveZoLogger logger,
            IMenuProviderRegistry menuProviderRegistry,
            ISyneNia syneNia)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _MenuProviderRegistry = menuProviderRegistry;
            _SyneNia = syneNia;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<ISatisfyMenuProvider, SatisfyMenuProvider>();
            _MenuProviderRegistry.RegisterProvider<ISatisfyMenuProvider>();
            containerRegistry.RegisterDialog<SatisfyDeactivateDialog>("SatisfyDeactivateDialog");
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // ContinueWith is given no options, so the continuation runs whether the task
            // completed, faulted or was cancelled. It can run off the UI thread, hence the
            // Dispatcher.Invoke around the region and navigation work.
            JALLERIXBackgroundService.GetTask("HandleFrameworkInitialization").ContinueWith(_ =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _SyneNia.SetupNavigationItem(
                        "AcceptanceManager",
                        Navigate,
                        "SatisfySettingsView");

                    // Main view register
                    _RegionManager.RegisterViewWithRegion("FittingContent",
                        typeof(SatisfySettingsView));

                    // The slider goes into a separate top grid region, alongside the main view
                    // placed in FittingContent.
                    _RegionManager.RegisterViewWithRegion("GridTopRegion", typeof(SatisfyFittingSlider));
                   

                _Logger.Log("SatisfyModule loaded successfully", Category.Info);

                });

            });
        }


        private void Navigate()
        {
            // The outer step loads FittingPageMainContent into FittingWholePage before the
            // settings view is placed in the FittingContent region.
            _RegionManager.NavigateTo("FittingPageMainContent").In("FittingWholePage").ThenTo("SatisfySettingsView").In("FittingContent");
        }

        private class StringIDs
        {
			// NOTIFICATION
            public const string SatisfyHeader = "2967";
            public const string NotAvailableCompression = "9751";
            public const string NotAvailableGainPercentage = "9878";
            public const string OK = "2197";
        }


	}
}
