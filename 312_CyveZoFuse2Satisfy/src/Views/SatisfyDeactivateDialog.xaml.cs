using System.Windows.Controls;
using CyveZo.Fuse2.Satisfy.ViewModels;

namespace CyveZo.Fuse2.Satisfy.Views
{
    /// <summary>
    /// The dialog the settings view opens to end Satisfy ("SatisfyDeactivateDialog").
    /// </summary>
    public partial class SatisfyDeactivateDialog : ContentPresenter
    {
        public SatisfyDeactivateDialog(SatisfyDeactivateViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
