using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;

namespace CyveZo.Fuse2.HITest.Views
{
    /// <summary>
    /// A step of the test mode, shown in its main content region; its view model builds the
    /// screen's content.
    /// </summary>
    public partial class ConfirmationView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ConfirmationView(IConfirmationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
