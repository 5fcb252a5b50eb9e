using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Instruments.Views
{
    /// <summary>
    /// The instruments' DFS calibration screen (no file held it: its plainest form, bound to its view model)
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
