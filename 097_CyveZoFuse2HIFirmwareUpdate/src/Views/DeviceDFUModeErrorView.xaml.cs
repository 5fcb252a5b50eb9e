using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.Views
{
    /// <summary>
    /// A step of the firmware update flow, shown in the flow's content region; its view model
    /// builds the screen's content.
    /// </summary>
    public partial class DeviceDFUModeErrorView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public DeviceDFUModeErrorView(IDeviceDFUModeErrorViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
