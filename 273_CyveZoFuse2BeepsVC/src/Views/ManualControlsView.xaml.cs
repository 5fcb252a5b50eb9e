/*
 * Code-behind for the manual controls view that forwards the WPF Loaded and Unloaded events to its
 * view model's Prism navigation callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.BeepsVC.ViewModels;

namespace CyveZo.Fuse2.BeepsVC.Views
{
    public partial class ManualControlsView : ContentPresenter
    {
        public ManualControlsView()
            : this(null)
        {

        }

        public ManualControlsView(ManualControlsViewModel viewModel)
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
