/*
 * Code-behind for the collapsed sidebar, which hosts one Prism region named
 * SidebarClosedIconsRegion. KeepAlive follows the system state service, so the view is kept alive
 * during a fitting session and may otherwise be discarded when navigation moves away.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Prism.Regions;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.JALLERIX.Views.Sidebar
{
  public partial class SidebarClosedView : ContentControl, IRegionsContainer, IRegionMemberLifetime
  {
    private readonly ISystemStateService _SystemStateService;

    public SidebarClosedView(ISystemStateService systemStateService)
    {
      InitializeComponent();
      _SystemStateService = systemStateService;
    }

    public bool NotAutoPopulate { get; set; } = false;

    public bool IsPopulated { get; set; } = false;

    public IList<string> Regions => new List<string>
    {
      "SidebarClosedIconsRegion",
    };

    public bool KeepAlive => _SystemStateService.IsInFittingSession;
  }
}
