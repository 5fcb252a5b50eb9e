/*
 * Implements ICrosMenuProvider without adding any menus: SetupMenus returns an already completed
 * task, and Dispose only suppresses finalization. The constructor stores the region manager, but
 * nothing here reads it.
 */
using System;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Regions;


namespace CyveZo.Fuse2.Cros
{
    public sealed class CrosMenuProvider : ICrosMenuProvider
    {
        private RegionManager? _RegionManager;

        public CrosMenuProvider(RegionManager regionManager)
        {
            _RegionManager = regionManager;
        }

        public System.Threading.Tasks.Task SetupMenus()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
