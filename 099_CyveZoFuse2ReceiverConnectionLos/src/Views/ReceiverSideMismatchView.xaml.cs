using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverSideMismatchView.xaml
    /// </summary>
    public partial class ReceiverSideMismatchView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ReceiverSideMismatchView(IReceiverSideMismatchViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
