using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Instruments.Views
{
    /// <summary>
    /// The instruments' DFS calibration screen
    /// </summary>
    public partial class DFSCalibrationView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public DFSCalibrationView(IDFSCalibrationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
