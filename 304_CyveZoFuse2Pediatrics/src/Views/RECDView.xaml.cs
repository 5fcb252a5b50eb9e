/*
 * Code-behind for the RECD view, which PediatricsModule registers in PediatricsMainContent. Its
 * DataContext is an injected IRECDViewModel, if one is given.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class RECDView : IRegionMemberLifetime
{
    public RECDView() : this(null){}

    public RECDView(IRECDViewModel? viewModel)
    {
        if (viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
