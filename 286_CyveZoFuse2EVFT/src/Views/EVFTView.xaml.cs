/*
 * Code-behind that sets the view model as data context before the XAML loads and relays content
 * load and unload to its Prism navigation callbacks.
 */
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.EVFT.ViewModels;


namespace CyveZo.Fuse2.EVFT.Views
{
    public partial class EVFTView
    {
        public EVFTView()
            : this(null) { }

        public EVFTView(EVFTViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The context is passed as null, so the view model's handlers must accept a null context.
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
