using CyveZo.Fuse2.TSG.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.TSG.Views;

public partial class TSGView : ContentPresenter
{
    public TSGView() : this(null)
    {
    }

    public TSGView(TSGViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
