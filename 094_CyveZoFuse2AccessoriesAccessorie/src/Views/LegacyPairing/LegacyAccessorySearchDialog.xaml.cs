using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views.LegacyPairing
{
    /// <summary>
    /// The search dialog the legacy pairing dialog opens while it searches.
    /// </summary>
    public partial class LegacyAccessorySearchDialog : ContentPresenter
    {
        public LegacyAccessorySearchDialog(LegacyAccessorySearchDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
