using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views.LegacyPairing
{
    /// <summary>
    /// The legacy pairing dialog AccessoriesModule registers under its type name.
    /// </summary>
    public partial class LegacyAccessoryPopupView : ContentPresenter
    {
        public LegacyAccessoryPopupView(LegacyAccessoryPopupViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
