using System.Windows.Controls;
using CyveZo.Fuse2.Patient.ViewModels.Profile;

namespace CyveZo.Fuse2.Patient.Views.Profile
{
    /// <summary>
    /// Asks whether the gains are recalculated after the profile preferences change.
    /// </summary>
    public partial class ConfirmRecalculateView : UserControl
    {
        public ConfirmRecalculateView(ConfirmRecalculateViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
