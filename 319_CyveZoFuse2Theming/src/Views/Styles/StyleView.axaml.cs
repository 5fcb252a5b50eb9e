using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Theming.ViewModels.Styles;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Theming.Views.Styles
{
    /// <summary>
    /// Interaction logic for StyleView.xaml
    /// </summary>
    public partial class StyleView : ContentPresenter, IRegionsContainer
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value to ignore support from auto populate.
        /// </summary>
        /// <value>The not to auto populate.</value>
        public bool NotAutoPopulate { get; set; }

        /// <summary>
        /// Gets or sets IsPopulated.
        /// </summary>
        /// <value>Is already populated.</value>
        public bool IsPopulated { get; set; }

        /// <summary>
        /// Gets the regions.
        /// </summary>
        /// <value>The regions.</value>
        public IList<string> Regions
        {
            get
            {
                // A fresh list naming the single region this view hosts is built on every read, so
                // changes a caller makes to it are not kept.
                return new List<string>
                {
                    "ThemingStyleNavigationContentRegion"
                };
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleView"/> class.
        /// </summary>
        public StyleView()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public StyleView(StyleViewModel viewModel)
        {
            // Null, as passed by the parameterless constructor, leaves DataContext unset so it is
            // inherited from the parent element.
            if (viewModel != null)
            {
                DataContext = viewModel;
            }

            InitializeComponent();
        }

        #endregion
    }
}
