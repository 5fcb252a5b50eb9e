using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// The save flow's CloudDataMismatched screen: its view model's content, shown in SaveMainRegion.
    /// </summary>
    public partial class CloudDataMismatchedView : ContentPresenter
    {
        public CloudDataMismatchedView(ICloudDataMismatchedViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
