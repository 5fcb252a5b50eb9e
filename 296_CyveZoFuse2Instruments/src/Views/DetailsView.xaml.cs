/*
 * Code-behind for the details page: the injected view model becomes DataContext, and it reports
 * DetailsLowerRegion, into which InstrumentModule registers InstrumentsInformationView; the list
 * is rebuilt on every read.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Instruments.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Instruments.Views
{
    [ViewSortHint("A")]
    public partial class DetailsView : ContentPresenter, IRegionsContainer
    {
        public DetailsView(DetailsViewModel viewModel)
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

        public IList<string> Regions => new List<string> { "DetailsLowerRegion" };
    }
}
