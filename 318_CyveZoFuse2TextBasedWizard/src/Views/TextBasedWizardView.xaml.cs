/*
 * Code-behind for the wizard view. It sets the given view model as the data context before loading
 * the XAML and tells Prism not to keep the view alive. It also names the two nested regions the
 * view hosts.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.TextBasedWizard.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.TextBasedWizard.Views
{
    /// <summary>
    /// Interaction logic for TextBasedWizardView.xaml
    /// </summary>

    public partial class TextBasedWizardView : ContentPresenter, IRegionMemberLifetime, IRegionsContainer
    {
        /// <summary>
        /// Chains to the other constructor with null, so DataContext is explicitly set to null.
        /// </summary>
        public TextBasedWizardView() : this(null)
        {          
        }

        public TextBasedWizardView(TBWViewModel viewModel)
        {
            base.DataContext = viewModel;
            InitializeComponent();
            
        }

        #region IRegionMemberLifetime Members

        public bool KeepAlive
        {
            // Returning false makes Prism remove the view from its region once it is deactivated.
            get { return false; }
        }

        #endregion

        #region IRegionsContainer Members

        public bool NotAutoPopulate
        {
            get;
            set;
        }

        public bool IsPopulated
        {
            get;
            set;
        }

        public IList<string> Regions
        {
            get
            {
                // A new list is built on every read, so a caller changing it does not affect later
                // reads.
                var regions = new List<string>();
                regions.Add("TextBasedWizardCharts");
                regions.Add("TextbasedWizardPrograms");
                return regions;
            }
        }

        #endregion
    }
}
