using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// The save flow's PerformSave screen: its view model's content, shown in SaveMainRegion.
    /// </summary>
    public partial class PerformSaveView : ContentPresenter
    {
        public PerformSaveView(IPerformSaveViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
