using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for MismatchingMarieReceiversView.xaml
    /// </summary>
    public partial class MismatchingMarieReceiversView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public MismatchingMarieReceiversView(IMismatchingMarieReceiversViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
