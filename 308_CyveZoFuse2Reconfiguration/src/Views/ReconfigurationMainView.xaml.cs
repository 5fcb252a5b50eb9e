/*
 * Code-behind for the reconfiguration shell view. It binds ReconfigurationMainViewModel and
 * reports, through IRegionsContainer, that it hosts the ReconfigurationMainContent region. That
 * region is the one the module fills with child views and the context names as MainRegionName.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Regions;
using CyveZo.Fuse2.Reconfiguration.ViewModels;

namespace CyveZo.Fuse2.Reconfiguration.Views
{
    /// <summary>
    /// Interaction logic for ReconfigurationMainView.xaml
    /// </summary>
    public partial class ReconfigurationMainView : ContentControl, IRegionMemberLifetime, IRegionsContainer
    {
        public ReconfigurationMainView(ReconfigurationMainViewModel reconfigurationMainViewModel)
        {
            DataContext = reconfigurationMainViewModel;
            InitializeComponent();
        }
        /// <summary>
        /// False lets Prism remove this view from its region when it is deactivated rather than
        /// reuse it.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #region  IRegionsContainer implementation
        /// <summary>
        /// A new list is built on every read, so callers cannot change the set of region names by
        /// editing the returned list.
        /// </summary>
        public IList<string> Regions { get { return new List<string> { "ReconfigurationMainContent" }; } }
        public bool IsPopulated { get; set; }

        /// <summary>
        /// Starts true.
        /// </summary>
        public bool NotAutoPopulate { get; set; } = true;
        #endregion
    }
}
