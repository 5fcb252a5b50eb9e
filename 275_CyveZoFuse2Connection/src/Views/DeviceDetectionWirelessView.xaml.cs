/*
 * A Prism view that takes its view model by injection as its DataContext and lists the one named
 * region it contains.
 */
namespace CyveZo.Fuse2.Connection.Views
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Fuse2.Connection.ViewModels.Interfaces;
    using Prism.Regions;
    using Fuse3.Presentation.Interfaces;
    using ViewModels;

    /// <summary>
    /// Interaction logic for DeviceDetectionWirelessView.xaml
    /// </summary>
    public partial class DeviceDetectionWirelessView : ContentPresenter, IRegionMemberLifetime, IRegionsContainer
    {
        /// <summary>
        /// False makes Prism remove this view from its region when it is deactivated.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// A new single-entry list is built on every read.
        /// </summary>
        public IList<string> Regions => new List<string> { "DiscoveryScreenCommunicationInterface" };
        
        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }

        public DeviceDetectionWirelessView(IDeviceDetectionWirelessViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
