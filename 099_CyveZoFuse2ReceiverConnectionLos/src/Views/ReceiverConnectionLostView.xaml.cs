using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverConnectionLostView.xaml
    /// </summary>
    public partial class ReceiverConnectionLostView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ReceiverConnectionLostView(IReceiverConnectionLostViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
