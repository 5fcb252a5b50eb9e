using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogAutoFitWarningView.xaml (no file held it: its plainest form, bound to its view model)
    /// </summary>
    public partial class DialogAutoFitWarningView : ContentPresenter
    {
        public DialogAutoFitWarningView(DialogAutoFitWarningViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
