/*
 * A WPF view that sets its view model as DataContext before loading its XAML. It is not kept alive
 * after navigation.
 */
using Prism.Regions;
using CyveZo.Fuse2.TSG.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.TSG.Views;

public partial class TSGMainView : ContentPresenter, IRegionMemberLifetime, IRegionsContainer
{
    public TSGMainView() : this(null)
    {
    }

    public TSGMainView(TSGMainViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }

    public bool KeepAlive => false;
    public bool NotAutoPopulate { get; set; }
    public bool IsPopulated { get; set; }
    /// <summary>
    /// Each read builds a new list, so changing the returned list leaves later reads unchanged.
    /// </summary>
    public IList<string> Regions => new List<string> { "TSGChartsRegion", "TSGProgramStrip", "TSGAdjustmentsRegion" };
}
