/*
 * Code-behind that takes an injected IDSLv5ABRCorrectionsViewModel as its DataContext. Because
 * KeepAlive is false, Prism removes the view from its region on deactivation.
 */
using CyveZo.Fuse2.Pediatrics.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class DSLv5ABRCorrectionsView : IRegionMemberLifetime
{
    public DSLv5ABRCorrectionsView() : this(null){}

    public DSLv5ABRCorrectionsView(IDSLv5ABRCorrectionsViewModel? viewModel)
    {
        if (viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
