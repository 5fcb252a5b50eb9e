using System.Windows.Controls;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for ReconfigureView.xaml
    /// </summary>
    public partial class ReconfigureView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public ReconfigureView(IReconfigureViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
