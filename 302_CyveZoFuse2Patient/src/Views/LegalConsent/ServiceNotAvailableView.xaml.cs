using System.Windows.Controls;
using CyveZo.Fuse2.Patient.ViewModels.LegalConsent;

namespace CyveZo.Fuse2.Patient.Views.LegalConsent
{
    /// <summary>
    /// Tells the user that the remote service is not available; OK closes it.
    /// </summary>
    public partial class ServiceNotAvailableView : UserControl
    {
        public ServiceNotAvailableView(ServiceNotAvailableViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
