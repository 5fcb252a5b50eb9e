using System.Windows.Controls;
using CyveZo.Fuse2.ProgramStrip.ViewModels;

namespace CyveZo.Fuse2.ProgramStrip.Views
{
    /// <summary>
    /// Auto relate on the whole screen, in the connection and save flows.
    /// </summary>
    public partial class AutoRelateFullScreen : ContentPresenter
    {
        public AutoRelateFullScreen(AutoRelateFullScreenViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
