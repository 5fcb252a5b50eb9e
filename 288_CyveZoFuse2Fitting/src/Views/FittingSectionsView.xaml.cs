/*
 * Code-behind that binds the sections view model and, through Regions, names the four child
 * regions it hosts. The module navigates two of them, ChartsContent and FittingAdjustments.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingSectionsView.xaml.
    /// </summary>
    public partial class FittingSectionsView : ContentPresenter, IRegionsContainer
    {
        /// <inheritdoc/>
        public FittingSectionsView(FittingSectionsViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }

        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }

        private IList<string> _Regions;
        public IList<string> Regions
        {
            get
            {
                // The list is created on first read; later callers share and can change that same
                // list.
                return _Regions ??= new List<string>
                {
                    "ChartsContent",
                    "ProgramStrip",
                    "Programs",
                    "FittingAdjustments"
                };
            }
        }
    }
}
