/*
 * Code-behind for the fitting page. The view model arrives through the constructor, and Regions
 * names the single child region, FittingWholePage, that the module's view registration and
 * navigation fill.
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
    /// Interaction logic for FittingPage.xaml
    /// </summary>
    public partial class FittingPage : ContentPresenter, IRegionsContainer
    {
        public FittingPage(FittingPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        private void FittingPage_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private IList<string> _Regions;
        public IList<string> Regions
        {
            get
            {
                // The list is built on first read, and the same instance is returned afterwards.
                return _Regions ??= new List<string> { "FittingWholePage" };
            }
        }

        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }
    }
}
