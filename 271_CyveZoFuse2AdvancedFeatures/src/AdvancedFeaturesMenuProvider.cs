/*
 * Supplies the menu provider that the module registers. The constructor keeps the region manager,
 * string service and menu service handed in by the container, and SetupMenus hands menu building
 * to the WPF dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures
{
    public sealed class AdvancedFeaturesMenuProvider : IAdvancedFeaturesMenuProvider, IMenuProvider, IDisposable
    {
        private const string ADVANCED_FEATURES_STRINGID = "1986";
        private IRegionManager _RegionManager;
        private IMenuService _MenuService;
        private IStringServiceManager _StringService;

        public AdvancedFeaturesMenuProvider(IRegionManager regionManager, IStringServiceManager stringService, IMenuService menuService)
        {
            _RegionManager = regionManager;
            _StringService = stringService;
            this._MenuService = menuService;
        }

        public async Task SetupMenus()
        {
            // Queued at ContextIdle, so BuildMenus runs on the UI thread after pending
            // higher-priority work; awaiting the DispatcherOperation finishes once it has run.
            // Needs a live WPF Application, since Application.Current is dereferenced directly.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        private void BuildMenus()
        {
        }
    }
}
