using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogExtendedRangeView.xaml
    /// </summary>
    public partial class DialogExtendedRangeView : ContentPresenter
    {
        public DialogExtendedRangeView(DialogExtendedRangeViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
