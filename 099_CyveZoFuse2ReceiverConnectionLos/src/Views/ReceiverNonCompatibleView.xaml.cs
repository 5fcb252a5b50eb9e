using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.Views
{
    /// <summary>
    /// Interaction logic for ReceiverNonCompatibleView.xaml
    /// </summary>
    public partial class ReceiverNonCompatibleView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ReceiverNonCompatibleView(IReceiverNonCompatibleViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
