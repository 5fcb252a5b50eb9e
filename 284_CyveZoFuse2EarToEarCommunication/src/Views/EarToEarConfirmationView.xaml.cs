using System.Windows.Controls;
using CyveZo.Fuse2.EarToEarCommunication.ViewModels;

namespace CyveZo.Fuse2.EarToEarCommunication.Views
{
    /// <summary>
    /// The dialog the module registers as "EarToEarConfirmationView", bound to its view model.
    /// </summary>
    public partial class EarToEarConfirmationView : ContentPresenter
    {
        public EarToEarConfirmationView(IEarToEarConfirmationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
