/*
 * Code-behind for the REUG view, which PediatricsModule registers in PediatricsMainContent. It
 * uses an injected IREUGViewModel, when present, as its DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class REUGView : IRegionMemberLifetime
{
    public REUGView() : this(null){}

    public REUGView(IREUGViewModel? viewModel)
    {
        if(viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
