using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.ExpressFit.Views

{
    /// <summary>
    /// Interaction logic for the Physical Properties view
    /// </summary>
    public partial class PhysicalPropertiesView : ContentPresenter, IRegionMemberLifetime
    {
        /// <summary>
        /// Auto dispose view in prism region goes when going to data saving, free the
        /// view from tha dispose but keeping the view model disposable.
        /// </summary>
        public bool KeepAlive { get; } = false;

        /// <summary>
        /// View constructor
        /// </summary>
        /// <param name="viewModel">Menu of choice items</param>
        public PhysicalPropertiesView(IPhysicalPropertiesViewModel viewModel)
        {
            // The view model is set as the data context even when null, so the bindings still
            // resolve against whatever was passed in.
            DataContext = viewModel;
            if (viewModel != null)
            {
                // The selector is looked up lazily through a function, so it resolves from this
                // view's resources whenever the view model asks, and yields null if the key is not
                // found.
                viewModel.ItemTemplateSelectorFunction = () => TryFindResource("PhysicalPropertiesItemTemplateSelector");
            }
            InitializeComponent();
        }
    }
}
