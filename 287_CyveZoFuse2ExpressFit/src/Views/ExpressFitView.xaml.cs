/*
 * Hosts the ExpressFit content area as a Prism region member bound to its injected view model. It
 * exposes the single nested region "ExpressFitContentRegion" and starts with automatic population
 * switched off.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using Prism.Regions;

using CyveZo.Fuse2.ExpressFit.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.Views
{
    /// <summary>
    /// Interaction logic for ExpressFitView.xaml
    /// </summary>
    // Interaction logic for the ExpressFit content region.
    public partial class ExpressFitView : ContentPresenter, IRegionsContainer, IRegionMemberLifetime
    {
        #region Public Properties
        /// <summary>
        /// Initialized to true; outside code may clear it.
        /// </summary>
        public bool NotAutoPopulate { get; set; } = true;

        public ExpressFitView(ExpressFitViewModel viewModel)
        {
            DataContext = viewModel;
            // Called after DataContext is set, so XAML bindings find the view model immediately.
            InitializeComponent();  // load the associated xaml file.
        }

        /// <summary>
        /// False lets Prism remove this view from its region once it is deactivated.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        public bool IsPopulated { get; set; }

        public IList<string> Regions
        {
            get
            {
                // A new list is built on every read, so callers cannot alter the names that later
                // reads return.
                return new List<string>
                       {
                           "ExpressFitContentRegion"
                       };
            }
        }
        #endregion Public Properties
    }
}
