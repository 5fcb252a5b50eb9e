/*
 * Code-behind for the RECD/REUG centre view, bound to a concrete RECDREUGCenterViewModel when one
 * is given. It is not kept alive in its region.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class RECDREUGCenterView : IRegionMemberLifetime
{
    public RECDREUGCenterView() : this(null){}

    public RECDREUGCenterView(RECDREUGCenterViewModel? viewModel)
    {
        if(viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
