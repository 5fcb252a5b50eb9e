using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels;

namespace CyveZo.Fuse2.Instruments.Views
{
    /// <summary>
    /// The instrument details' fitting-range tab
    /// </summary>
    [ViewSortHint("A")]
    public partial class FittingRangeView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public FittingRangeView(FittingRangeViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
