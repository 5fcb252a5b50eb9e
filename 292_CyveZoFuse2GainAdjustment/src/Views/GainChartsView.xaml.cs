/*
 * Shows the gain charts with its injected view model as DataContext, which is set before
 * InitializeComponent so bindings resolve against it. It turns Loaded and Unloaded into the view
 * model's navigation callbacks and names two mute icon regions it contains.
 */
using CyveZo.Fuse3.Presentation.Interfaces;

using System.Collections.Generic;
using System.Windows;
using CyveZo.Fuse2.GainAdjustment.ViewModels;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.GainAdjustment.Views;
public partial class GainChartsView : ContentPresenter, IRegionsContainer
{
    public GainChartsView(GainChartsViewModel viewModel)
    {
        DataContext = viewModel;
        
        InitializeComponent();
    }

    /// <summary>
    /// Each read builds a new two-item list holding the left and right mute icon regions.
    /// </summary>
    public IList<string> Regions => new List<string>() { FittingNames.IconMuteLeftRegionInGainChart, FittingNames.IconMuteRightRegionInGainChart };
    public bool NotAutoPopulate { get; set; }
    public bool IsPopulated { get; set; }

    /// <summary>
    /// The context passed is null, so the view model's OnNavigatedTo must not need a navigation
    /// context.
    /// </summary>
    private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
    {
        (DataContext as INavigationAware)?.OnNavigatedTo(null);
    }

    private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
    {
        (DataContext as INavigationAware)?.OnNavigatedFrom(null);
    }
}
