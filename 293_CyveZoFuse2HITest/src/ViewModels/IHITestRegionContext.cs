using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    /// <summary>
    /// Callbacks the host assigns so that region view models can toggle navigation items, allow
    /// exiting and run async cleanup.
    /// </summary>
    public interface IHITestRegionContext
    {
        Action<string, bool> SetNavigationItemEnabled { get; set; }
        Action<bool> CanExitAction { get; set; }
        Func<Task> CleanupAction { get; set; }
    }
}
