namespace CyveZo.Fuse2.Cros.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Prism.Regions;
    using CyveZo.Fuse2.Cros.ViewModels;

    /// <summary>
    /// Interaction logic for CrosView.xaml
    /// </summary>
    public partial class CrosView : ContentPresenter
    {
        public CrosView()
        : this(null)
        { }

        /// <summary>
        /// The parameterless constructor passes null, so the view can exist without a view model
        /// and the load handlers then do nothing.
        /// </summary>
        public CrosView(CrosViewModel? viewModel)
        {
            DataContext = viewModel;

            this.InitializeComponent();
        }

        /// <summary>
        /// A view shown inside another view is not a navigation target itself, so the view model's
        /// navigation hooks are called here when the view becomes visible.
        /// </summary>
        private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            // Prism uses INavigationAware and IRegionMemberLifetime
            if (DataContext is INavigationAware navigationAware)
            {
                // Notify that the nearest view that houses this content control has been navigated to (since this view know is visible)
                navigationAware.OnNavigatedTo(default(NavigationContext)!);
            }
        }

        /// <summary>
        /// Mirrors the load handler: leaving the visual tree is reported as navigating away, again
        /// with a null context.
        /// </summary>
        private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            // Prism uses INavigationAware and IRegionMemberLifetime
            if (DataContext is INavigationAware navigationAware)
            {
                // Notify that the nearest view that houses this content control has been navigated from as this view is no longer visible
                navigationAware.OnNavigatedFrom(default(NavigationContext)!);
            }
        }
    }
}
