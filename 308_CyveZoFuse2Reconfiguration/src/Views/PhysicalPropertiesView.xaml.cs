/*
 * Code-behind for the physical properties view. It binds the injected view model and lets the
 * model fetch its item template selector from this view's resources on demand. KeepAlive is false,
 * so Prism drops the view from its region when it is deactivated.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for PhysicalPropertiesView.xaml
    /// </summary>
    public partial class PhysicalPropertiesView : ContentPresenter, IRegionMemberLifetime
    {
        public bool KeepAlive
        {
            get { return false; }
        }

        public PhysicalPropertiesView(IPhysicalPropertiesViewModel viewModel)
        {
            this.DataContext = viewModel;

            if (viewModel != null)
            {
                // The lambda looks up the resource only when called, so resources loaded by
                // InitializeComponent are available by then. TryFindResource returns null when the
                // key is missing.
                viewModel.ItemTemplateSelectorFunction = () => TryFindResource("SMPhysicalPropertiesItemTemplateSelector");
            }

            InitializeComponent();
        }
    }
}
