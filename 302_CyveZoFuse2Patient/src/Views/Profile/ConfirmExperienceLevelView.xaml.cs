using System.Windows.Controls;
using CyveZo.Fuse2.Patient.ViewModels.Profile;

namespace CyveZo.Fuse2.Patient.Views.Profile
{
    /// <summary>
    /// Asks whether a new experience level recalculates gains and targets or the targets only.
    /// </summary>
    public partial class ConfirmExperienceLevelView : UserControl
    {
        public ConfirmExperienceLevelView(ConfirmExperienceLevelViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
