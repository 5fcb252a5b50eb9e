/*
 * Code-behind for the gain adjustment page. It injects the view model as DataContext and resets
 * and initializes that view model when its content control is initialized. When the user navigates
 * away, it always approves the navigation first. If DFS calibration is recommended and the session
 * is not in auto-fit, it then navigates MainContent to the instrument details view and the whole
 * setup region to the DFS calibration view.
 */
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.PhysicalProperties.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Instruments.Views
{
    [ViewSortHint("B")]
    public partial class GainAdjustmentPropertiesPage : IConfirmNavigationRequest, IRegionMemberLifetime
    {
        private const string DFSCalibrationView = "DFSCalibrationView";
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;

        private IRegionManager _RegionManager;

        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public GainAdjustmentPropertiesPage(
            GainAdjustmentPropertiesViewModel gainAdjustmentPropertiesViewModel,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionHandler)
        {
            DataContext = gainAdjustmentPropertiesViewModel;
            _CalibrationHandler = calibrationHandler;
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            InitializeComponent();
        }

        /// <summary>
        /// False tells Prism to remove this view from the region when it is deactivated instead of
        /// keeping it.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        private void ContentControl_Initialized(object sender, System.EventArgs e)
        {
            var dataContext = DataContext as GainAdjustmentPropertiesViewModel;
            if (dataContext != null)
            {
                // Both products are cleared before Initialize, so the view model starts from an
                // empty state each time the control is built.
                dataContext.RightProduct = null;
                dataContext.LeftProduct = null;
                dataContext.Initialize();
            }
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, System.Action<bool> continuationCallback)
        {
            // The pending navigation is approved before the check, so the DFS navigation below is
            // issued in addition to it. IsDFSCalibrationRecommended is not reset here.
            continuationCallback?.Invoke(true);
            if (_CalibrationHandler.IsDFSCalibrationRecommended &&
                _SessionHandler.IsInAutoFit == false)
            {
                _RegionManager
                    .NavigateTo("InstrumentDetailsMain")
                    .In("MainContent")
                    .ThenTo(DFSCalibrationView)
                    .In("InstrumentSetupWholeRegion");
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse an existing instance of this page for any navigation
            // request.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
