/*
 * Code-behind for the RECD/REUG side view, bound to a concrete RECDREUGSideViewModel when one is
 * given. Prism discards it once it is deactivated.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class RECDREUGSideView : IRegionMemberLifetime
{
    public RECDREUGSideView() : this(null){}

    public RECDREUGSideView(RECDREUGSideViewModel? viewModel)
    {
        if(viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }
    public bool KeepAlive => false;
}
