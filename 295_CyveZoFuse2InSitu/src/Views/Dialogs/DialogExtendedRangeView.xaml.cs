using System.Windows.Controls;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogExtendedRangeView.xaml (no file held it: its plainest form, bound to its view model)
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
