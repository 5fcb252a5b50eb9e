using System.Windows.Controls;
using CyveZo.Fuse2.Patient.ViewModels;

namespace CyveZo.Fuse2.Patient.Views.Profile
{
    /// <summary>
    /// Asks how the fitting is recalculated after the audiogram changes: gains and MPO only, or
    /// the fine tunings too.
    /// </summary>
    public partial class AudiogramConfirmRecalculateView : UserControl
    {
        public AudiogramConfirmRecalculateView(AudiogramConfirmRecalculateViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
