/*
 * Defines the Prism module for HI test mode. During RegisterTypes it registers the test's
 * invokers, context and view models, plus its menu provider. During OnInitialized, which Prism
 * calls afterwards, it places HITestMainView in the shell region and registers the step views in
 * the HI test content region. It logs once all of this is done.
 */
using DRANOZA.Web.Invokers;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.HITest.ViewModels;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest
{
    public class HITestModeModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Only the region manager, menu provider registry and logger are stored, because they are
        /// the only services the later steps use.
        /// </summary>
        public HITestModeModule(IRegionManager regionManager, ISyneNia syneNia, IMenuProviderRegistry menuProviderRegistry, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            _MenuProviderRegistry = menuProviderRegistry;
            _Logger = logger;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // HITestInvoker is registered under both invoker interfaces as transient, so each
            // interface resolves to its own separate instance rather than a shared one.
            containerRegistry.Register<IHITestInvoker, HITestInvoker>();
            containerRegistry.Register<ITestDeviceInvoker, HITestInvoker>();
            containerRegistry.Register<IHITestContext, HITestContext>();
            containerRegistry.Register<IHITestMainViewModel, HITestMainViewModel>();
            containerRegistry.Register<IStartViewModel, StartViewModel>();
            containerRegistry.Register<IConfirmationViewModel, ConfirmationViewModel>();
            containerRegistry.Register<ITestDeviceViewModel, TestDeviceViewModel>();
            containerRegistry.Register<ITestReconnectViewModel, TestReconnectViewModel>();
            containerRegistry.Register<ITestRestoreViewModel, TestRestoreViewModel>();
            containerRegistry.Register<ITestDeviceSpecificationViewModel, TestDeviceSpecificationViewModel>();
            containerRegistry.Register<IExitWithoutRestoreWarningViewModel, ExitWithoutRestoreWarningViewModel>();
            containerRegistry.Register<ILostConnectionViewModel, LostConnectionViewModel>();
            containerRegistry.Register<IHITestRegionContext, HITestRegionContext>();

            //menu providers
            containerRegistry.Register<IHITestMenuProvider, HITestMenuProvider>();
            // The registry is given only the interface type, and that type is registered with the
            // container on the line above.
            _MenuProviderRegistry.RegisterProvider<IHITestMenuProvider>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterViews();
            _Logger.Log("HITestModeModule loaded successfully", Category.Information);
        }

        private void RegisterViews()
        {
            // RegisterViewWithRegion registers the type by region name, so the view is created and
            // added when the "ShellContent" region becomes available, not at this call.
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof (HITestMainView));
            RegisterMainContentRegionViews();
        }

        private void RegisterMainContentRegionViews()
        {
            // Seven step views are passed in, and all of them share the HI test content region
            // inside the main view.
            RegisterViewTypes(typeof(StartView), typeof(ConfirmationView), typeof(TestDeviceView), typeof(TestReconnectView), typeof(TestRestoreView), typeof(ExitWithoutRestoreWarningView), typeof(LostConnectionView));
        }

        private void RegisterViewTypes(params System.Type[] viewTypes)
        {
            foreach (var viewType in viewTypes)
            {
                // Every type goes into the same "HITestMainContent" region in the order listed,
                // which starts with StartView.
                _RegionManager.RegisterViewWithRegion("HITestMainContent", viewType);
            }
        }
    }
}
