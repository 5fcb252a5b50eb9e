using System.Windows.Controls;
using System.Windows;
using Prism.Regions;
namespace CyveZo.Fuse2.InSitu.Views
{
    /// <summary>
    /// Interaction logic for InSituPrepEnvView.xaml
    /// </summary>
    public partial class InSituPrepEnvView : ContentPresenter, INavigationAware
    {
        private NavigationContext _NavigationContext;

        public InSituPrepEnvView()
        {
            InitializeComponent();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model comes from the region context, which is available only once the view
            // is in the tree, so it is read on Loaded.
            DataContext = RegionContext.GetObservableContext(this).Value;
            // Load and unload replay navigation with the last stored context, which is null if
            // Prism never called IsNavigationTarget first.
            OnNavigatedTo(_NavigationContext);
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            OnNavigatedFrom(_NavigationContext);
        }

        #region INavigationAware implementation

        /// <summary>
        /// Tells whether this is the target view
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;

            // Without a navigation-aware view model the existing instance is always reused as the
            // target.
            return (DataContext as INavigationAware)?.IsNavigationTarget(navigationContext) ?? true;
        }

        /// <summary>
        /// Called when the view goes away
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;

            (DataContext as INavigationAware)?.OnNavigatedFrom(navigationContext);
        }

        /// <summary>
        /// Called when the view is shown
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;

            (DataContext as INavigationAware)?.OnNavigatedTo(navigationContext);
        }

        #endregion
    }
}
