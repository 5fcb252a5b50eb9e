/*
 * Popup view for pairing: a supplied view model is switched to dialog mode with the BLE section
 * hidden and then bound. KeepAlive false lets Prism drop the view from a region after navigating
 * away.
 */
using Prism.Regions;
using CyveZo.Fuse2.AccessoryPairing.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.AccessoryPairing.Views
{
    /// <summary>
    /// Interaction logic for AccessoriesPairingPopupView.xaml
    /// </summary>
    public partial class AccessoriesPairingPopupView : ContentPresenter, IRegionMemberLifetime
    {
        public AccessoriesPairingPopupView() : this(null) { }

        public AccessoriesPairingPopupView(AccessoryPairingViewModel viewModel)
        {
            InitializeComponent();
            if (viewModel is null) return;
            viewModel.IsDialogMode = true;
            viewModel.IsBleVisible = false;
            DataContext = viewModel;
        }

        public bool KeepAlive => false;
    }
}
