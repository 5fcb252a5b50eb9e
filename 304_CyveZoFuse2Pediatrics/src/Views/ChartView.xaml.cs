/*
 * Chart code-behind derived from EarSideRegionContextView. The parameterless constructor passes
 * null, which leaves the inherited DataContext unless a ChartViewModel is injected.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using CyveZo.Fuse2.UICommon.Views;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class ChartView : EarSideRegionContextView, IRegionMemberLifetime
{
    public ChartView() : this(null){}

    public ChartView(ChartViewModel? viewModel)
    {
        if(viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
