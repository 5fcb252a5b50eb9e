using System.Windows.Controls;
using CyveZo.Fuse2.ProgramStrip.ViewModels;

namespace CyveZo.Fuse2.ProgramStrip.Views
{
    /// <summary>
    /// The program tools bar (manage programs, copy, paste, recalculate) beside the program strip.
    /// </summary>
    public partial class ProgramToolsBar : ContentPresenter
    {
        public ProgramToolsBar(ProgramToolBarViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
