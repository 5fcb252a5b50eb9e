/*
 * Code-behind that takes the concrete DSLv5CopyrightViewModel rather than an interface. A null
 * argument, as from the parameterless constructor, keeps the inherited DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class DSLv5CopyrightView : IRegionMemberLifetime
{
    public DSLv5CopyrightView() : this(null){}

    public DSLv5CopyrightView(DSLv5CopyrightViewModel? viewModel)
    {
        if (viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
