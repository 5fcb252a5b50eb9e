using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogFittingWarningView.xaml
    /// </summary>
    public partial class DialogFittingWarningView : ContentPresenter
    {
        public DialogFittingWarningView(DialogFittingWarningViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
