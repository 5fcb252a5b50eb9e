using System.Windows.Controls;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for ReconfigureSelectionView.xaml
    /// </summary>
    public partial class ReconfigureSelectionView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public ReconfigureSelectionView(IReconfigureSelectionViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
