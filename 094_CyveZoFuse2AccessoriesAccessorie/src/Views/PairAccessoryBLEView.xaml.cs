using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// The BLE pairing dialog AccessoriesModule registers under its type name.
    /// </summary>
    public partial class PairAccessoryBLEView : ContentPresenter
    {
        public PairAccessoryBLEView(PairAccessoryBLEViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
