/*
 * Code-behind for a sidebar section; with KeepAlive false, the region drops the instance once it
 * is deactivated.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.Fitting.ViewModels;
using Unity;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for GpsSidebarSectionView.xaml.
    /// </summary>
    public partial class GpsSidebarSectionView : IRegionMemberLifetime
    {
        /// <inheritdoc/>
        public GpsSidebarSectionView() : this(null) { }

        /// <inheritdoc/>
        public GpsSidebarSectionView(GpsSidebarSectionViewModel viewModel)
        {
            // With no view model, DataContext stays unset and is inherited from the parent.
            if (viewModel != null)
            {
                DataContext = viewModel;
            }

            InitializeComponent();
        }

        /// <inheritdoc/>
        public bool KeepAlive => false;
    }
}
