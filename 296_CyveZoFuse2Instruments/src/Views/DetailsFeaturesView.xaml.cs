using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels;

namespace CyveZo.Fuse2.Instruments.Views
{
    /// <summary>
    /// The instrument details' features tab
    /// </summary>
    [ViewSortHint("B")]
    public partial class DetailsFeaturesView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public DetailsFeaturesView(DetailsFeaturesViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
