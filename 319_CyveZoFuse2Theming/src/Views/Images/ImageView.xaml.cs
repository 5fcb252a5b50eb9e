/*
 * Image page view: it binds an optional ImageViewModel and exposes one region name for image
 * navigation content.
 */
using CyveZo.Fuse2.Theming.ViewModels.Images;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Images
{
    public partial class ImageView : ContentPresenter, IRegionsContainer
    {
        public ImageView() : this(null)
        {
        }

        public ImageView(ImageViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }

            InitializeComponent();
        }

        #region IRegionsContainer Members

        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }
        /// <summary>
        /// A new one-item list is built each time Regions is read.
        /// </summary>
        public IList<string> Regions => [
                "ThemingImageNavigationContentRegion"
                ];

        #endregion
    }
}
