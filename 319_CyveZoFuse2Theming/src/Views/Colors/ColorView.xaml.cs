/*
 * Colour page view: it binds an optional ColorViewModel and exposes one region name for colour
 * navigation content.
 */
using CyveZo.Fuse2.Theming.ViewModels.Colors;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Colors
{
    public partial class ColorView : ContentPresenter, IRegionsContainer
    {
        public ColorView() : this(null)
        {

        }

        public ColorView(ColorViewModel viewModel)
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
        /// Each read builds a new one-item list, so changes made to the returned list are not kept.
        /// </summary>
        public IList<string> Regions => [
                "ThemingColorNavigationContentRegion"
                ];

        #endregion
    }
}
