using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels;

namespace CyveZo.Fuse2.Instruments.Views
{
    /// <summary>
    /// The instrument details' specification tab
    /// </summary>
    [ViewSortHint("C")]
    public partial class DetailsSpecificationView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public DetailsSpecificationView(DetailsSpecificationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
