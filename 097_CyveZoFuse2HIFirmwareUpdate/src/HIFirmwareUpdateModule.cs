namespace CyveZo.Fuse2.HIFirmwareUpdate
{
    using System;
    using Prism.Ioc;
    using Prism.Modularity;
    using Prism.Regions;
    using CyveZo.Fuse2.ContextClient;
    using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;
    using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
    using CyveZo.Fuse2.HIFirmwareUpdate.Views;
    using Fuse3.Logging.Interfaces;
    using CyveZo.Fuse3.Presentation.Interfaces;

    /// <summary>
    /// The hearing instrument firmware update feature module.
    /// </summary>
    /// <seealso cref="IModule" />
    public class HIFirmwareUpdateModule : IModule
    {
        /// <summary>
        /// The region manager
        /// </summary>
        private readonly IRegionManager _RegionManager;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// The Menu provider registry
        /// </summary>
        private readonly IMenuProviderRegistry _MenuProviderRegistry;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateModule"/> class.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="menuProviderRegistry">The menu provider registry.</param>
        public HIFirmwareUpdateModule(IRegionManager regionManager, ICyveZoLogger logger, IMenuProviderRegistry menuProviderRegistry)
        {
            this._RegionManager = regionManager;
            this._Logger = logger;
            this._MenuProviderRegistry = menuProviderRegistry;
        }

        /// <summary>
        /// Registers the types.
        /// </summary>
        /// <param name="containerRegistry">The container registry.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These are transient registrations, so each resolve yields a new invoker and context,
            // and with them a fresh state machine.
            containerRegistry.Register<IHIFirmwareUpdateInvoker, HIFirmwareUpdateInvoker>();
            containerRegistry.Register<IHIFirmwareUpdateContext, HIFirmwareUpdateContext>();
            containerRegistry.Register<IHIFirmwareUpdateMenuProvider, HIFirmwareUpdateMenuProvider>();

            containerRegistry.Register<IHIFirmwareUpdateAvailableViewModel, HIFirmwareUpdateAvailableViewModel>();
            containerRegistry.Register<IHIFirmwareUpdateFailedViewModel, HIFirmwareUpdateFailedViewModel>();
            containerRegistry.Register<IHIFirmwareUpdateReconnectionFailedViewModel, HIFirmwareUpdateReconnectionFailedViewModel>();
            containerRegistry.Register<IHIFirmwareUpdateSuccessfulViewModel, HIFirmwareUpdateSuccessfulViewModel>();
            containerRegistry.Register<IHIFirmwareUpdateViewModel, HIFirmwareUpdateViewModel>();
            containerRegistry.Register<IDeviceDFUModeErrorViewModel, DeviceDFUModeErrorViewModel>();

            // Registering the provider lets the shell call SetupMenus, which is where the menus
            // are actually built.
            this._MenuProviderRegistry.RegisterProvider<IHIFirmwareUpdateMenuProvider>();
        }

        /// <summary>
        /// Handles tasks after all modules are loaded.
        /// </summary>
        /// <param name="containerProvider">The container provider.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            this.RegisterViews();

            this._Logger.Log("HIFirmwareUpdateModule loaded successfully");
        }

        /// <summary>
        /// Registers the views.
        /// </summary>
        private void RegisterViews()
        {
            // The main view is attached to ShellContent and hosts HIFirmwareUpdateMainContent, the
            // region the context passes as MainRegionName.
            this._RegionManager.RegisterViewWithRegion("ShellContent", typeof(HIFirmwareUpdateMainView));
            var hiFwUpdateViews = new[]
            {
                typeof(HIFirmwareUpdateAvailableView),
                typeof(HIFirmwareUpdateFailedView),
                typeof(HIFirmwareUpdateSuccessfulView),
                typeof(HIFirmwareUpdateReconnectionFailedView),
                typeof(HIFirmwareUpdateView),
                typeof(DeviceDFUModeErrorView)
            };
            // The same step views are registered in two regions so the flow can be shown inside
            // its own main view or in the connection content.
            this.RegisterChildViews("HIFirmwareUpdateMainContent", hiFwUpdateViews);
            this.RegisterChildViews("MainConnectionContent", hiFwUpdateViews);
        }

        /// <summary>
        /// Registers the child views.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="viewTypes">The view types.</param>
        private void RegisterChildViews(string regionName, params Type[] viewTypes)
        {
            foreach (var viewType in viewTypes)
            {
                this._RegionManager.RegisterViewWithRegion(regionName, viewType);
            }
        }
    }
}
