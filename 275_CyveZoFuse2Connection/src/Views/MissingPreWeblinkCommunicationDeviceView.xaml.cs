/*
 * Binds the view to a missing-device view model and tells that view model that the missing device
 * is the pre-Weblink kind.
 */
using Prism.Regions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Connection.Views
{
    /// <summary>
    /// Interaction logic for MissingPreWeblinkCommunicationDeviceView.xaml
    /// </summary>
    public partial class MissingPreWeblinkCommunicationDeviceView : IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public MissingPreWeblinkCommunicationDeviceView(IMissingCommunicationDeviceViewModel viewModel)
        {
            DataContext = viewModel;
            // A null view model is tolerated: the view still loads, just without a device type
            // set.
            if (viewModel != null)
                viewModel.MissingCommunicationDevice = CommunicationDeviceType.PreWeblinkDevice;
            InitializeComponent();
        }
    }
}
