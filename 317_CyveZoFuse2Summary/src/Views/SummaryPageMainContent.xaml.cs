/*
 * Binds the main content view model and, as a region container, declares the SummaryContent and
 * SummaryFooterContent regions.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class SummaryPageMainContent : IRegionsContainer
    {
        private IList<string> _Regions;

        /// <summary>
        /// The list is created on first read and cached in _Regions, so every read returns the same
        /// instance and changes to it persist.
        /// </summary>
        public IList<string> Regions => _Regions ??
                                        (_Regions = new List<string>
                                                     {
                                                         "SummaryContent",
                                                         "SummaryFooterContent"
                                                     });
        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }

        public SummaryPageMainContent(SummaryPageMainContentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
