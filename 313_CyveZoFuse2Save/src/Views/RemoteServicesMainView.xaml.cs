/*
 * Content presenter whose bindings resolve against the injected view model. It names a single
 * child region and tells Prism not to keep it once it is deactivated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Save.Views
{
    /// <summary>
    /// Interaction logic for RemoteServicesMainView.xaml
    /// </summary>
    public partial class RemoteServicesMainView : ContentPresenter, IRegionMemberLifetime, IRegionsContainer
    {
        public bool KeepAlive
        {
            // False makes Prism remove the view from its region when it is deactivated, so each
            // navigation builds a fresh one.
            get { return false; }
        }

        public IList<string> Regions
        {
            get
            {
                // A new list is returned on every read, so callers cannot change the declared
                // region set.
                return new List<string> {
                                    "SaveRemoteServiceRegion"
                                };
            }
        }

        public bool IsPopulated { get; set; }

        /// <summary>
        /// Defaults to true, while IsPopulated starts false.
        /// </summary>
        public bool NotAutoPopulate { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteServicesMainView"/> class.
        /// </summary>
        public RemoteServicesMainView(ICloudDataMismatchedViewModel viewModel)
        {
            // Set before InitializeComponent so the XAML bindings find the view model when they
            // are first evaluated.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
