using CyveZo.Fuse2.TSG.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.TSG.Views;

public partial class TSGChartsView : ContentPresenter
{
    public TSGChartsView() : this(null)
    {
    }

    public TSGChartsView(TSGChartViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
