using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// The dialog that renames a paired streamer, opened by name from its card.
    /// </summary>
    public partial class EditNameView : ContentPresenter
    {
        public EditNameView(EditDeviceNameViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
