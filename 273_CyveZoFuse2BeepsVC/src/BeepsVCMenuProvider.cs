/*
 * Sets up the BeepsVC menus on the UI thread: SetupMenus queues BuildMenus on the application
 * dispatcher at ContextIdle priority and awaits it. The services injected in the constructor are
 * kept in fields for that build step to use.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.BeepsVC
{
    public sealed class BeepsVCMenuProvider : IBeepsVCMenuProvider
    {
        private IMenuService _MenuService;
        private IStringServiceManager _StringService;
        private IRegionManager _RegionManager;
        private IPreferenceService _PreferenceService;
        public BeepsVCMenuProvider(
            IMenuService menuService,
            IStringServiceManager stringService,
            IRegionManager regionManager,
            IPreferenceService preferenceService)
        {
            _MenuService = menuService;
            _StringService = stringService;
            _RegionManager = regionManager;
            _PreferenceService = preferenceService;
        }

        public async Task SetupMenus()
        {
            // Awaiting the dispatcher operation finishes once BuildMenus has run on the UI thread.
            // ContextIdle priority puts it behind higher-priority work such as input, layout and
            // rendering.
            await Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        public void Dispose()
        {
            // No resources are released here; finalization is only suppressed.
            GC.SuppressFinalize(this);
        }

        private void BuildMenus()
        {
        }

        private class RuntimeStrings
        {
            public const string BeepsVC = "9260";
        }
    }
}
