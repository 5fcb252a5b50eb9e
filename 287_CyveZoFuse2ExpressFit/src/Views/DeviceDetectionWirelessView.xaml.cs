/*
 * Hosts the wireless device-detection screen as a Prism region member bound to its injected view
 * model. It names one nested region through the regions-container contract.
 */
using Prism.Regions;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.ExpressFit.Views
{
    /// <summary>
    /// A special view used for the wireless disoveery
    /// </summary>
    public partial class DeviceDetectionWirelessView : ContentPresenter, IRegionMemberLifetime, IRegionsContainer
    {
        #region Public Properties

        /// <summary>
        /// False lets Prism remove this view from its region once it is deactivated.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        public IList<string> Regions
        {
            get
            {
                // A new one-item list is built on every read, so a caller that changes it does not
                // affect later reads.
                return new List<string>
                {
                    "DiscoveryScreenCommunicationInterface"
                };
            }
        }

        /// <summary>
        /// Left at its default of false, unlike the ExpressFit views, which start it at true.
        /// </summary>
        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }

        #endregion Public Properties

        public DeviceDetectionWirelessView(IDeviceDetectionWirelessViewModel viewModel)
        {
            // The data context is set before the XAML loads, so its bindings see the view model
            // from the start.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
