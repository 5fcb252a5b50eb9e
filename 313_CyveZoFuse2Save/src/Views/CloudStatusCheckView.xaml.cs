using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// The save flow's CloudStatusCheck screen: its view model's content, shown in SaveMainRegion.
    /// </summary>
    public partial class CloudStatusCheckView : ContentPresenter
    {
        public CloudStatusCheckView(ICloudStatusCheckViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
