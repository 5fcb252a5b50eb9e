/*
 * Binds the view to its physical-properties view model and gives it a deferred lookup of this
 * view's item template selector.
 */
using Prism.Regions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Connection.Views
{
    public partial class PhysicalPropertiesView : IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public PhysicalPropertiesView(IPhysicalPropertiesViewModel viewModel)
        {
            DataContext = viewModel;
            if (viewModel != null)
                viewModel.ItemTemplateSelectorFunction = () => TryFindResource("PhysicalPropertiesItemTemplateSelector");
            InitializeComponent();
        }
    }
}
