/*
 * Code-behind for the physical properties page. It injects the view model as DataContext and
 * resets and initializes that view model when its content control is initialized. On leaving, it
 * either lets the navigation proceed or cancels it and redirects to the DFS calibration view. The
 * redirect happens when calibration is recommended and the session is not in auto-fit.
 */
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.PhysicalProperties.ViewModels;
using CyveZo.Fuse2.UICommon;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Instruments.Views
{
    [ViewSortHint("B")]
    public partial class PhysicalPropertiesPage : IConfirmNavigationRequest, IRegionMemberLifetime
    {
        private const string DFSCalibrationView = "DFSCalibrationView";
        private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private IFittingAPISessionPropertiesHandler _SessionProperties;

        private IRegionManager _RegionManager;

        public PhysicalPropertiesPage(PhysicalPropertiesViewModel physicalPropertiesViewModel, IFittingAPIDfsCalibrationHandler calibrationHandler,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IRegionManager regionManager)
        {
            DataContext = physicalPropertiesViewModel;
            _CalibrationHandler = calibrationHandler;
            _SessionProperties = sessionProperties;
            _RegionManager = regionManager;
            InitializeComponent();
        }

        /// <summary>
        /// False tells Prism to drop this view from the region once it is deactivated.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        private void ContentControl_Initialized(object sender, System.EventArgs e)
        {
            var dataContext = DataContext as PhysicalPropertiesViewModel;
            if (dataContext != null)
            {
                // Products are cleared before Initialize so the view model starts empty each time
                // the control is built.
                dataContext.RightProduct = null;
                dataContext.LeftProduct = null;
                dataContext.Initialize();
            }
        }
        public void ConfirmNavigationRequest(NavigationContext navigationContext, System.Action<bool> continuationCallback)
        {
            if (_CalibrationHandler.IsDFSCalibrationRecommended && _SessionProperties.IsInAutoFit == false)
            {
                // The requested navigation is cancelled, and the redirect is queued on the
                // dispatcher so it starts after this confirmation call returns.
                continuationCallback?.Invoke(false);

                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                 {
                     // Clearing the flag first means that when the calibration navigation asks
                     // this page to confirm again, it takes the else branch and is allowed through
                     // instead of being cancelled again.
                     _CalibrationHandler.IsDFSCalibrationRecommended = false;
                     _RegionManager.NavigateTo(DFSCalibrationView).In("InstrumentSetupWholeRegion");
                 }));
            }
            else
            {
                continuationCallback?.Invoke(true);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses an existing instance of this page.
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
