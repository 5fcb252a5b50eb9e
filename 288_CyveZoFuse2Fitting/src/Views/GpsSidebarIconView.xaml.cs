/*
 * Code-behind for the sidebar icon. The sort hint orders it among the views in its region, and
 * because KeepAlive is false the region drops it when it is deactivated.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.Fitting.ViewModels;
using Unity;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for GpsSidebarIconView.xaml.
    /// </summary>
	[ViewSortHint("4")]
    public partial class GpsSidebarIconView : IRegionMemberLifetime
    {
        /// <inheritdoc/>
        public GpsSidebarIconView() : this(null) { }

        /// <inheritdoc/>
        public GpsSidebarIconView(GpsSidebarIconViewModel viewModel)
        {
            // The parameterless constructor passes null, which leaves DataContext unset so it is
            // inherited from the parent.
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
