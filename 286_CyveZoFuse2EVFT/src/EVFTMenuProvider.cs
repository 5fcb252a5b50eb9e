/*
 * Keeps the injected region, string, menu, session and features services and queues menu building
 * onto the WPF UI dispatcher. A navigation helper opens nested regions down to the gain charts,
 * and a check tests both ears' active products.
 */
using System;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CyveZo.Fuse2.EVFT
{
    public sealed class EVFTMenuProvider : IEVFTMenuProvider, IMenuProvider, IDisposable
    {
        private IRegionManager _RegionManager;
        private IStringServiceManager _StringService;
        private IMenuService _MenuService;
        private IFittingAPISessionPropertiesHandler _Session;
        private IFittingAPIFeaturesHandler _FeaturesHandler;

        public EVFTMenuProvider(IRegionManager regionManager, IStringServiceManager stringService, IMenuService menuService, IFittingAPISessionPropertiesHandler session, IFittingAPIFeaturesHandler featuresHandler)
        {
            _RegionManager = regionManager;
            _StringService = stringService;
            _MenuService = menuService;
            _FeaturesHandler = featuresHandler;
            _Session = session;
        }

        public async Task SetupMenus()
        {
            // The DispatcherOperation is awaited, so the task finishes only after BuildMenus has
            // run at ContextIdle priority, after higher-priority dispatcher work;
            // Application.Current must exist.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        private void BuildMenus()
        {
        }

        private void ShowEnvironmentalOptimizer()
        {
            // Each view is placed in the region named by the In that follows it, so the steps must
            // stay in this nesting order.
            _RegionManager
                .NavigateTo("FittingPage")
                .In("MainContent")
                .ThenTo("FittingPageMainContent")
                .In("FittingWholePage")
                .ThenTo("FittingSectionsView")
                .In("FittingContent")
                .ThenTo("EVFTView")
                .In("FittingAdjustments")
                .ThenTo("GainChartsView")
                .In("ChartsContent");
        }

        private bool CanShowEnvironmentalOptimizer()
        {
            // The null-conditional chain with == true turns any missing session, product or store
            // into false; either side supporting it is enough.
            return _Session?.RightActiveProduct?.ProductStore?.IsEVFTSupported == true
                   || _Session?.LeftActiveProduct?.ProductStore?.IsEVFTSupported == true;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
