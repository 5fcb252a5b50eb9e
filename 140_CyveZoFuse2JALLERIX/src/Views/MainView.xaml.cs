using System.Windows.Controls;
using CyveZo.Fuse2.JALLERIX.ViewModels;

namespace CyveZo.Fuse2.JALLERIX.Views
{
    /// <summary>
    /// The shell's content: the sidebar, opened or closed as its view model says, beside the main
    /// system content.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView(MainViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
