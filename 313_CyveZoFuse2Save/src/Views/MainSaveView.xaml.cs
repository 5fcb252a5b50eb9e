/*
 * Hosts the save screen, binding it to IMainSaveViewModel and declaring SaveMainRegion for the
 * save sub-views.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// Interaction logic for MainSaveView.xaml
    /// </summary>
    public partial class MainSaveView : ContentControl, IRegionsContainer, IRegionMemberLifetime
    {
        public MainSaveView(IMainSaveViewModel viewModel)
        {
            // The DataContext is set before InitializeComponent so XAML bindings resolve against
            // the view model as soon as they load.
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Tells Prism to remove this view from its region once it is deactivated rather than
        /// keeping it cached.
        /// </summary>
        public bool KeepAlive => false;

        public bool IsPopulated { get; set; }
        public bool NotAutoPopulate { get; set; } = true;

        public IList<string> Regions => new List<string> { "SaveMainRegion" };
    }
}
