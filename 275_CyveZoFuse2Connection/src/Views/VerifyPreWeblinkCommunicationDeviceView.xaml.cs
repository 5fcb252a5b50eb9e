/*
 * Hosts an injected view model as a Prism region view, setting it to verify a pre-Weblink
 * communication device before the XAML loads.
 */
using Prism.Regions;

using CyveZo.Fuse2.Connection.ViewModels.Interfaces;

using System.Windows.Controls;

namespace CyveZo.Fuse2.Connection.Views
{
    /// <summary>
    /// Interaction logic for VerifyPreWeblinkCommunicationDeviceView.xaml
    /// </summary>
    public partial class VerifyPreWeblinkCommunicationDeviceView : ContentPresenter, IRegionMemberLifetime
    {
        /// <summary>
        /// False lets Prism remove this view from its region once it is deactivated.
        /// </summary>
        public bool KeepAlive => false;

        public VerifyPreWeblinkCommunicationDeviceView(IVerifyCommunicationDeviceViewModel viewModel)
        {
            this.DataContext = viewModel;

            // A null view model is still accepted as the DataContext, but gets no device type.
            if (viewModel != null)
                viewModel.CommunicationDeviceTypeToVerify = CommunicationDeviceType.PreWeblinkDevice;

            InitializeComponent();
        }
    }
}
