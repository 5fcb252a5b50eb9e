using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// The save flow's PackageWarning screen: its view model's content, shown in SaveMainRegion.
    /// </summary>
    public partial class PackageWarningView : ContentPresenter
    {
        public PackageWarningView(IPackageWarningViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
