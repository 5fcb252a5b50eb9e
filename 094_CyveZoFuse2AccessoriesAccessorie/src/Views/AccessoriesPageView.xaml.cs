/*
 * Code-behind for the accessories page. It takes its view model through the constructor as
 * DataContext and forwards load and unload to that model's navigation callbacks, passing null
 * context.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    [ViewSortHint("C")]
    public partial class AccessoriesPageView : ContentPresenter
    {
        public AccessoriesPageView(ViewModels.AccessoriesPageViewModel vModel)
        {
            InitializeComponent();
            DataContext = vModel;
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
