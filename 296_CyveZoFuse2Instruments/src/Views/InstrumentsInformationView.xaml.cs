/*
 * Code-behind for the instrument information panel in DetailsLowerRegion: the injected view model
 * becomes DataContext, and it hosts DetailsTabRegion, where the fitting range tab and, depending
 * on a preference, the features and specification tabs are registered.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Instruments.ViewModels;

namespace CyveZo.Fuse2.Instruments.Views
{
    [ViewSortHint("A")]
    public partial class InstrumentsInformationView : ContentPresenter, IRegionsContainer
    {
        public InstrumentsInformationView(InstrumentInformationViewModel viewModel)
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

        public IList<string> Regions => new List<string> { "DetailsTabRegion" };
    }
}
