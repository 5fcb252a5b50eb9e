using System.Windows.Controls;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Shows the message that the cloud does not support the instruments' firmware version.
    /// </summary>
    public partial class CloudMajorFirmwareVersionNotSupportedView : ContentPresenter
    {
        public CloudMajorFirmwareVersionNotSupportedView() : this(null)
        {
        }

        public CloudMajorFirmwareVersionNotSupportedView(CloudMajorFirmwareVersionNotSupportedViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }
            InitializeComponent();
        }
    }
}
