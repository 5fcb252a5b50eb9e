/*
 * Outermost instrument view, placed in MainContent: it sets the injected view model as DataContext
 * and reports InstrumentSetupWholeRegion, which holds either the setup content or the calibration
 * view.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using CyveZo.Fuse2.Instruments.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Instruments.Views
{
    public partial class InstrumentDetailsMain : ContentPresenter, IRegionsContainer
    {
        public InstrumentDetailsMain(InstrumentDetailsMainViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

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

        public IList<string> Regions => new List<string> { "InstrumentSetupWholeRegion" };
    }
}
