using System.Windows.Controls;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;

namespace CyveZo.Fuse2.Patient.Views
{
    /// <summary>
    /// The loading indicator shown in the patient and data-logging regions while their content loads.
    /// </summary>
    public partial class LoadingView : UserControl
    {
        public LoadingView(LoadingViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
