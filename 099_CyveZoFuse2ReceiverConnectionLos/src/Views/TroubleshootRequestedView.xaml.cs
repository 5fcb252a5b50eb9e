using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for TroubleshootRequestedView.xaml
    /// </summary>
    public partial class TroubleshootRequestedView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public TroubleshootRequestedView(ITroubleshootRequestedViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
