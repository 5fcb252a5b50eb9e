/*
 * Hosts the ExpressFit top-level page as a Prism region member bound to its injected view model.
 * It exposes the single nested region "ExpressFitWholePage" and starts with automatic population
 * switched off.
 */
using Prism.Regions;
using CyveZo.Fuse2.ExpressFit.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CyveZo.Fuse2.ExpressFit.Views
{
    /// <summary>
    /// Interaction logic for ExpressFitTopLevelView.xaml
    /// </summary>
    // Interaction logic for the ExpressFit top-level regions.
    public partial class ExpressFitTopLevelView : ContentPresenter, IRegionsContainer, IRegionMemberLifetime
    {
        #region Public Properties

        /// <summary>
        /// Starts at true; outside code may set it to false later.
        /// </summary>
        public bool NotAutoPopulate { get; set; } = true;

        public ExpressFitTopLevelView(ExpressFitTopLevelViewModel viewModel)
        {
            DataContext = viewModel;
            // Runs after DataContext is assigned, so XAML bindings resolve against the view model
            // at once.
            InitializeComponent();  // load the associated xaml file.
        }

        /// <summary>
        /// False lets Prism drop this view from its region when it is deactivated.
        /// </summary>
        public bool KeepAlive { get { return false; } }

        /// <summary>
        /// Not set in this class, so it starts at false.
        /// </summary>
        public bool IsPopulated { get; set; }

        public IList<string> Regions
        {
            get
            {
                // A fresh one-item list is returned on each read.
                return new List<string>
                       {
                           "ExpressFitWholePage"
                       };
            }
        }
        #endregion Public Properties
    }
}
