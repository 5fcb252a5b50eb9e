using System.Windows.Controls;
using CyveZo.Fuse2.EarToEarCommunication.ViewModels;

namespace CyveZo.Fuse2.EarToEarCommunication.Views
{
    /// <summary>
    /// The dialog the module registers as "EarToEarCommunicationView", bound to its view model.
    /// </summary>
    public partial class EarToEarCommunicationView : ContentPresenter
    {
        public EarToEarCommunicationView(IEarToEarCommunicationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
