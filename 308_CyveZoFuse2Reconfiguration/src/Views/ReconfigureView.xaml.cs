using System.Windows.Controls;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for ReconfigureView.xaml (no file held it: its plainest form, bound to its view model)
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
