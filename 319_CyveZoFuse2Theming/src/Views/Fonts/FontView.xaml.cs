/*
 * Font page view: it binds an optional FontViewModel and exposes one region name for font
 * navigation content.
 */
using Prism.Commands;
using CyveZo.Fuse2.Theming.ViewModels.Fonts;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Fonts
{
    public partial class FontView : ContentPresenter, IRegionsContainer
    {
        public FontView() : this(null)
        {

        }

        public FontView(FontViewModel viewModel)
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
        /// A new one-item list is created on every read.
        /// </summary>
        public IList<string> Regions => [
                "ThemingFontNavigationContentRegion"
                ];

        #endregion
    }
}
