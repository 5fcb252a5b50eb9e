using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using IRegionMemberLifetime = Prism.Regions.IRegionMemberLifetime;

namespace CyveZo.Fuse2.HIFirmwareUpdate.Views
{
    /// <summary>
    /// Main view for Hearing Instrument Firmware Update workflow.
    /// It is in charge of showing all main views.
    /// </summary>
    public partial class HIFirmwareUpdateMainView : IRegionMemberLifetime, IRegionsContainer
    {
        /// <summary>
        /// KeepAlive is false, so Prism removes this view from its region when navigating away
        /// instead of keeping it cached.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// A new list is built on every read, so changes made to the returned list are lost.
        /// </summary>
        public IList<string> Regions => new List<string> { "HIFirmwareUpdateMainContent" };

        /// <summary>
        /// Gets and sets if the region is populated or not
        /// </summary>
        public bool IsPopulated
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets if the region not allow to populated or not
        /// </summary>
        public bool NotAutoPopulate
        {
            get;
            // Defaults to true, so the region is not populated automatically.
            set;
        } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateMainView"/> class.
        /// </summary>
        public HIFirmwareUpdateMainView(HIFirmwareUpdateMainViewModel hiFirmwareUpdateMainViewModel)
        {
            // The view model is set before InitializeComponent so bindings resolve against it on
            // first load.
            DataContext = hiFirmwareUpdateMainViewModel;

            InitializeComponent();
        }
    }
}
