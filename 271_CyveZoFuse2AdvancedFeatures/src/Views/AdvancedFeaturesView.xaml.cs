/*
 * Content presenter that passes its load and unload events on to a navigation-aware DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    public partial class AdvancedFeaturesView : ContentPresenter
    {
        public AdvancedFeaturesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes a null navigation context, so OnNavigatedTo must accept null; a DataContext that
        /// is not INavigationAware is skipped.
        /// </summary>
        private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as INavigationAware)?.OnNavigatedTo(null);
        }

        private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as INavigationAware)?.OnNavigatedFrom(null);
        }
    }
}
