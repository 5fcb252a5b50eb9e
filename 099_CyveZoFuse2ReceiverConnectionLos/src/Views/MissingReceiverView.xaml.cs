using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for MissingReceiverView.xaml
    /// </summary>
    public partial class MissingReceiverView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public MissingReceiverView(IMissingReceiverViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
