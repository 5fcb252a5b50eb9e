using CyveZo.Fuse2.TSG.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.TSG.Views;

/// <summary>
/// The dialog the TSG view opens to link the two sides' settings ("TSGLinkDialog").
/// </summary>
public partial class TSGLinkDialog : ContentPresenter
{
    public TSGLinkDialog(TSGLinkDialogViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }
}
