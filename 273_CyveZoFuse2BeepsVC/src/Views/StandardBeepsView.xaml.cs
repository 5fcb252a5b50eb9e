using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.BeepsVC.ViewModels;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.Views
{
    public partial class StandardBeepsView : ContentPresenter
    {
        public StandardBeepsView()
            : this(null)
        {

        }

        public StandardBeepsView(StandardBeepsLandingPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();

        }

        private void ContentControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When focus leaves the page, any beep playing on either ear is stopped.
            // EarSide.Both is passed as the side, and the call blocks until stopping completes.
            if (!IsKeyboardFocusWithin)
            {
                if (DataContext is not StandardBeepsLandingPageViewModel landingPageViewModel) return;
                landingPageViewModel.StopPlaying(EarSide.Both).Await();
            }
        }

        /// <summary>
        /// As in ManualControlsView, Loaded and Unloaded drive the view model's navigation hooks
        /// with a null context.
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
