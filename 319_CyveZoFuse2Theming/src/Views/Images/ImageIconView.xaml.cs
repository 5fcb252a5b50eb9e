using CyveZo.Fuse2.Theming.ViewModels.Images;

namespace CyveZo.Fuse2.Theming.Views.Images
{
    /// <summary>
    /// The theming tool's icon images page: each image's browse picks a file for it.
    /// </summary>
    public partial class ImageIconView : ImageSelectionBaseView
    {
        public ImageIconView(ImageIconViewModel viewModel)
        {
            if (viewModel != null)
            {
                viewModel.BrowseCommand = new Prism.Commands.DelegateCommand<ViewModels.Support.StringResourceViewModel>(Browse);
                DataContext = viewModel;
            }

            InitializeComponent();
        }
    }
}
