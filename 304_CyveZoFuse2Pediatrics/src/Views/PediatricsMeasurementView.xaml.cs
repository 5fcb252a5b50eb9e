/*
 * Host view for the measurements page, shown in "MainSystemContent". It exposes the
 * PediatricsMainContent region, into which PediatricsModule registers RECDView and REUGView.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Prism.Regions;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.Views
{
    public partial class PediatricsMeasurementView : IRegionMemberLifetime, IRegionsContainer
    {
        public PediatricsMeasurementView() : this(null){}

        public PediatricsMeasurementView(IPediatricsMeasurementsViewModel? viewModel)
        {
            if (viewModel != null) DataContext = viewModel;

            InitializeComponent();
        }

        public bool KeepAlive => false;

        /// <summary>
        /// Each read builds a new list, so changes to the returned list are not kept.
        /// </summary>
        public IList<string> Regions => new List<string> {PediatricsNames.PediatricsMainContent};
        
        /// <summary>
        /// These flags are plain settable state; nothing in this class reads or changes them.
        /// </summary>
        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }
    }
}
