/*
 * Prism module that wires up the save feature. RegisterTypes maps the save interfaces and view
 * models to their implementations, and OnInitialized, which Prism calls after registration,
 * attaches views to regions. MainSaveView is placed in two shell regions, and the other save
 * screens go into SaveMainRegion, the region MainSaveView declares for itself.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Save.SaveStateMachine;
using CyveZo.Fuse2.Save.ViewModels;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse2.Save.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;

namespace CyveZo.Fuse2.Save
{
    public class SaveModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;

        public SaveModule(IRegionManager regionManager, ICyveZoLogger logger)
        {
            _RegionManager = regionManager;
            _Logger = logger;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            RegisterViews();
            _Logger.Log($"{typeof(SaveModule).Name} loaded successfully", Category.Info);
        }

        /// <summary>
        /// Prism's Register is transient, so every resolve of these interfaces builds a new
        /// instance and nothing here is shared as a singleton.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            //// Register service channel implementation
            containerRegistry.Register<ISaveInvoker, SaveInvoker>();
            containerRegistry.Register<ISaveContext, SaveContext>();

            //// Register view-model services
            containerRegistry.Register<IMainSaveViewModel, MainSaveViewModel>();
            containerRegistry.Register<ICloudDataMismatchedViewModel, CloudDataMismatchedViewModel>();
            containerRegistry.Register<IPackageWarningViewModel, PackageWarningViewModel>();
            containerRegistry.Register<IPerformSaveViewModel, PerformSaveViewModel>();
            containerRegistry.Register<ISaveSideProgressViewModel, SaveSideProgressViewModel>();
            containerRegistry.Register<ICloudSaveHelper, CloudSaveHelper>();
            containerRegistry.Register<ICloudStatusCheckViewModel, CloudStatusCheckViewModel>();
            containerRegistry.Register<ISubmitConsentViewModel, SubmitConsentViewModel>();
        }

        private void RegisterViews()
        {
            // The same view type is registered for two regions, so each region that appears gets
            // its own MainSaveView instance.
            _RegionManager.RegisterViewWithRegion("ShellContent", typeof(MainSaveView));
            _RegionManager.RegisterViewWithRegion("MainSystemContent", typeof(MainSaveView));
            RegisterViews(
                typeof(RemoteServicesMainView),
                typeof(CloudDataMismatchedView),
                typeof(PackageWarningView),
                typeof(PerformSaveView),
                typeof(CloudStatusCheckView),
                typeof(SubmitConsentView));
        }

        /// <summary>
        /// Each listed view is created when SaveMainRegion exists, which depends on a MainSaveView
        /// being present.
        /// </summary>
        private void RegisterViews(params Type[] viewTypes)
        {
            foreach (Type viewType in viewTypes)
            {
                _RegionManager.RegisterViewWithRegion("SaveMainRegion", viewType);
            }
        }
    }
}
