/*
 * Holds the callbacks shared through the region: the main view sets navigation enabling and exit
 * enabling, and screens set cleanup.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    public class HITestRegionContext : IHITestRegionContext
    {
        public Action<string, bool> SetNavigationItemEnabled { get; set; }

        public Action<bool> CanExitAction { get; set; }

        public Func<Task> CleanupAction { get; set; }
    }
}
