/*
 * Code-behind for the page that hosts the device controls: it sets the injected view model as
 * DataContext and names the one nested region the page contains.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.BeepsVC.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.BeepsVC.Views
{
    public partial class BeepsVCPage : ContentPresenter, IRegionsContainer
    {
        /// <summary>
        /// Chains to the other constructor with a null view model, so DataContext is set to null.
        /// </summary>
        public BeepsVCPage()
            : this(null)
        {

        }

        public BeepsVCPage(BeepsVCPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }
        public IList<string> Regions
        {
            get
            {
                // A new list is built on every get.
                return new List<string>
                {
                    "DeviceControlsMainContentRegion"
                };
            }
        }
    }
}
