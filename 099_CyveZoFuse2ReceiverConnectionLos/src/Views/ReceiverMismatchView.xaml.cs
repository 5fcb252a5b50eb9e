using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverMismatchView.xaml
    /// </summary>
    public partial class ReceiverMismatchView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ReceiverMismatchView(IReceiverMismatchViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
