/*
 * Code-behind for the view registered in "FittingRuleAudiogramDataRegion". Since KeepAlive is
 * false, Prism drops it from the region once it is deactivated.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using Prism.Regions;

namespace CyveZo.Fuse2.Pediatrics.Views;

public partial class AudiogramFittingRuleDataView : IRegionMemberLifetime
{
    public AudiogramFittingRuleDataView() : this(null){}

    public AudiogramFittingRuleDataView(IAudiogramFittingRuleDataViewModel? viewModel)
    {
        // DataContext is set before InitializeComponent so that bindings see the view model when
        // they load.
        if (viewModel != null) DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
}
