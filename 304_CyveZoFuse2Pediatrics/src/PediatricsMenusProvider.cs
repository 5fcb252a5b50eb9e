/*
 * Registers a hamburger-menu item in the patient area that navigates the "MainSystemContent"
 * region to PediatricsMeasurementView. SetupMenus queues BuildMenus on the WPF dispatcher at
 * ContextIdle priority and awaits it, so the item is built on the UI thread once higher-priority
 * work is done. The item's title is looked up by a fixed string key. Its command can run unless
 * the fitting session reports one side connected and one side simulated.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Regions;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Constants = CyveZo.Fuse2.Pediatrics.Support.Constants;

namespace CyveZo.Fuse2.Pediatrics
{
    public sealed class PediatricsMenusProvider : IPediatricsMenusProvider
    {
        private const string RECD_REUG  = "10132";

        private readonly IMenuService _MenuService;
        private readonly IRegionManager _RegionManager;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;
        
        public PediatricsMenusProvider(IMenuService menuService, IRegionManager regionManager, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler)
        {
            _MenuService = menuService;
            _RegionManager = regionManager;
            _StringService = stringService;
            _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
        }

        /// <summary>
        /// The returned task finishes only after BuildMenus has run on the dispatcher, because the
        /// DispatcherOperation from BeginInvoke is awaited.
        /// </summary>
        public async Task SetupMenus()
        {
            await Application.Current.Dispatcher.BeginInvoke(
                new Action(BuildMenus),
                DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Only finalization is suppressed; no held service is disposed.
        /// </summary>
        public void Dispose() => GC.SuppressFinalize(this);

        public void BuildMenus()
        {
            // A null menu service means nothing is registered. The command and the item share one
            // automation id.
            _MenuService?.RegisterHamburgerMenu(new CyveZoMenuItem  {
                ID = "PediatricsMeasurements",
                Location = HamburgerMenuLocation.Patient,
                SortIndex = 105,
                Title = _StringService.GetString(RECD_REUG),
                Command = new AnalyticsDelegateCommand(OnPediatricMeasurementsRequested, CanExecute, PatientAutomationIds.PediatricsMeasurementsAction, Category.UI),
                AutomationId = PatientAutomationIds.PediatricsMeasurementsAction
            });
        }

        private void OnPediatricMeasurementsRequested()
        {
            // This region is where PediatricsModule registers PediatricsMeasurementView; a null
            // region manager makes the command do nothing.
            _RegionManager?.NavigateTo(Constants.PediatricsMeasurementView).
                In("MainSystemContent");
        }

        /// <summary>
        /// Traced: a null handler gives null != true, so the command is enabled. A true result
        /// disables it, and a false result enables it.
        /// </summary>
        private bool CanExecute() => _FittingAPISessionPropertiesHandler?.IsOneSideConnectedOneSideSimulated() != true;
    }
}
