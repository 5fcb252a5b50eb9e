/*
 * Binds the save options view model and ties its navigation callbacks to loading: on Loaded and
 * Unloaded it calls OnNavigatedTo and OnNavigatedFrom with a null context, provided DataContext
 * implements INavigationAware.
 */
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;
using System.Windows;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class SaveOptionsView
    {
        public SaveOptionsView() 
            : this(viewModel:null)
        {
        }

        public SaveOptionsView(
            SaveOptionsViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();

            
        }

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
