using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogAutoFitWarningView.xaml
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
