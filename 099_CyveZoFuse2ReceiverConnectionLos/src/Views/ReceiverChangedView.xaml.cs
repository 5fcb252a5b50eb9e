using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverChangedView.xaml
    /// </summary>
    public partial class ReceiverChangedView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ReceiverChangedView(IReceiverChangedViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
