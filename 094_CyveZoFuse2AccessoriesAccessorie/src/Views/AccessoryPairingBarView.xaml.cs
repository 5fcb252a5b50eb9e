using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// Shown in the AccessoryPairingBar region.
    /// </summary>
    public partial class AccessoryPairingBarView : ContentPresenter
    {
        public AccessoryPairingBarView(AccessoryPairingBarViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
