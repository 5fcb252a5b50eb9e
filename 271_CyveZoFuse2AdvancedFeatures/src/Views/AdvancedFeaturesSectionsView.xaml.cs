/*
 * Code-behind for the sections view. It binds its view model and reports four child regions,
 * including AdvancedFeaturesAdjustments, where the speech or comfort view is navigated.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    public partial class AdvancedFeaturesSectionsView : ContentPresenter, IRegionsContainer
    {
        private IList<string> _Regions;

        public AdvancedFeaturesSectionsView(AdvancedFeaturesSectionsViewModel viewModel)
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
                // Built lazily once; later reads return the same cached list, so edits to it
                // persist.
                if (_Regions == null)
                {
                    _Regions = new List<string>
                    {
                        "AdvancedFeaturesChartsContent",
                        "AdvancedFeaturesProgramStrip",
                        "AdvancedFeaturesPrograms",
                        "AdvancedFeaturesAdjustments"
                    };
                }

                return _Regions;
            }
        }
    }
}
