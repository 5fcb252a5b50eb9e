using System.Windows.Controls;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for DFSCalibrationView.xaml
    /// </summary>
    public partial class DFSCalibrationView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public DFSCalibrationView(IDFSCalibrationViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
