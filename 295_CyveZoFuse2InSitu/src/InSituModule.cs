/*
 * Prism module that wires the InSitu screens into the shell's named regions and adds an "InSitu"
 * navigation item whose callback opens the preparation screen. The constructor keeps the injected
 * services. OnInitialized then replaces the stored container provider, registers the views, adds
 * the express-fit registrations, sets up the navigation item and logs. When the navigation item
 * fires, NavigateToInsitu resolves the session and in-situ handlers and navigates only if both
 * allow it.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.InSitu.ViewModels;
using CyveZo.Fuse2.InSitu.Views;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.InSitu
{
    public partial class InSituModule : IModule
    {
        /// <summary>
        /// nameof yields the literal "ExpressFitContent", so this region is distinct from
        /// "ExpressFitContentRegion" used alongside it.
        /// </summary>
        private const string ExpressFitContent = nameof(ExpressFitContent);

        private IContainerProvider            _ContainerProvider;
        private IRegionManager                _RegionManager;
        private ICyveZoLogger                _Logger;
        private ISyneNia            _SyneNia;

        public InSituModule(
            IRegionManager regionManager,
            ISyneNia syneNia,
            ICyveZoLogger logger,
            IContainerProvider containerProvider)
        {
            _RegionManager = regionManager;
            _SyneNia = syneNia;
            _Logger = logger;
            _ContainerProvider = containerProvider;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // CanLaunchInsitu resolves its handlers from whichever provider was stored last, so
            // from here on that is this one rather than the constructor's.
            _ContainerProvider = containerProvider;

            // Prism view discovery: each registered type is created and added when a region of
            // that name appears, so one view type can serve several regions.
            _RegionManager.RegisterViewWithRegion("PatientMainContent",  typeof(InSituMainPreparationView));
            _RegionManager.RegisterViewWithRegion("ShellContent",        typeof(InSituMainPreparationView));
            _RegionManager.RegisterViewWithRegion("PreparationRegion", typeof(InSituPrepInstrumentView));
            _RegionManager.RegisterViewWithRegion("PreparationRegion", typeof(InSituPrepPhysPropView));
            _RegionManager.RegisterViewWithRegion("PreparationRegion", typeof(InSituPrepEnvView));
            _RegionManager.RegisterViewWithRegion("PatientMainContent",            typeof(InSituMainAudiometryView));
            _RegionManager.RegisterViewWithRegion("ShellContent",                  typeof(InSituMainAudiometryView));
            // This region name is the one InSituMainAudiometryView lists in its Regions, so the
            // chart appears inside that view.
            _RegionManager.RegisterViewWithRegion("InSituMainAudiometryViewRegion", typeof(InSituAudiometryChartView));


            RegisterExpressFitContent();

            // NavigateToInsitu is passed as the callback.
            _SyneNia.SetupNavigationItem("InSitu", NavigateToInsitu, nameof(InSituMainPreparationView));
            _Logger.Log(nameof(InSituModule) + " loaded successfully", XPlatform.Logging.Interfaces.Category.Info);
        }

        private bool CanLaunchInsitu()
        {
            // Handlers are resolved on each call rather than cached.
            var session = _ContainerProvider.Resolve<IFittingAPISessionPropertiesHandler>();
            var insitu = _ContainerProvider.Resolve<IFittingAPIInSituPreparationHandler>();

            // The && short-circuits, so the connection check runs only when the session can be
            // modified.
            return session.CanModifySession && insitu.IsConnectionStateValidForInSitu();
        }

        private void RegisterExpressFitContent()
        {
            _RegionManager.RegisterViewWithRegion("ExpressFitContentRegion", typeof(InSituMainAudiometryView));
            _RegionManager.RegisterViewWithRegion("ExpressFitContentRegion", typeof(InSituMainPreparationView));
            _RegionManager.RegisterViewWithRegion(ExpressFitContent, typeof(InSituMainAudiometryView));
            _RegionManager.RegisterViewWithRegion(ExpressFitContent, typeof(InSituMainPreparationView));
        }

        private void NavigateToExpressFitInsitu()
        {
            // The instrument view goes into "PreparationRegion", which InSituMainPreparationView
            // declares. The main view therefore has to be placed first, as this chain does.
            _RegionManager.NavigateTo(nameof(InSituMainPreparationView))
                          .In(ExpressFitContent)
                          .ThenTo(nameof(InSituPrepInstrumentView))
                          .In("PreparationRegion");
        }

        private void NavigateToInsitu()
        {
            // When the check fails, nothing is shown and no navigation occurs.
            if(CanLaunchInsitu())
            {
                // Passes IsInSituFromPatient=true so the target can tell it was opened from the
                // patient area.
                _RegionManager.NavigateTo(nameof(InSituMainPreparationView))
                     .In("PatientMainContent", new NavigationParameters { { "IsInSituFromPatient", true } });
            }
        }
    }
}
