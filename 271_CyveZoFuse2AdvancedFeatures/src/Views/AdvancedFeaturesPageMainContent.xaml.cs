/*
 * Code-behind for the page's main content. It binds its view model and reports two hosted regions:
 * the sections area and the footer that holds the RFT indicator when that indicator is enabled.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    public partial class AdvancedFeaturesPageMainContent : ContentPresenter, IRegionsContainer
    {
        private IList<string> _Regions;

        public IList<string> Regions
        {
            get
            {
                // Built on the first read and cached after that, so every caller shares one list
                // and later reads see any change made to it.
                if (_Regions == null)
                {
                    _Regions = new List<string>
                    {
                        "AdvancedFeaturesContent",
                        "AdvancedFeaturesFooterContent"
                    };
                }

                return _Regions;
            }
        }

        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }

        public AdvancedFeaturesPageMainContent(AdvancedFeaturesPageMainContentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
