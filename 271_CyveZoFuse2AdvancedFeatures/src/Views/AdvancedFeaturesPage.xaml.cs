/*
 * Code-behind for the outermost Advanced Features page. It binds its view model and reports its
 * single child region.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    public partial class AdvancedFeaturesPage : ContentPresenter, IRegionsContainer
    {
        /// <summary>
        /// Chains with a null view model, which leaves DataContext null.
        /// </summary>
        public AdvancedFeaturesPage() : this(null)
        {
        }

        public AdvancedFeaturesPage(AdvancedFeaturesPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }

        /// <summary>
        /// A new list is built on every read, so edits to the returned list are lost.
        /// </summary>
        public IList<string> Regions => new List<string> { "AdvancedFeaturesMainContent" };
    }
}
