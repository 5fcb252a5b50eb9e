/*
 * Code-behind that forwards Prism navigation callbacks to its DataContext whenever that
 * DataContext implements INavigationAware. On Loaded it takes the DataContext from the region
 * context and replays OnNavigatedTo; on Unloaded it replays OnNavigatedFrom. Both replays use the
 * last navigation context seen.
 */
using System.Windows;
using Prism.Common;
using Prism.Regions;
using CyveZo.Fuse2.InSitu.ViewModels;

namespace CyveZo.Fuse2.InSitu.Views
{
    /// <summary>
    /// Interaction logic for InSituPrepPhysPropView.xaml
    /// </summary>
    public partial class InSituPrepPhysPropView : INavigationAware
    {
        #region Members

        /// <summary>
        /// Last context passed to any navigation callback; it stays null until Prism calls one, so
        /// Loaded may forward null.
        /// </summary>
        private NavigationContext _NavigationContext;

        #endregion Members

        #region Ctor

        public InSituPrepPhysPropView()
        {
            InitializeComponent();
        }

        #endregion Ctor

        #region Events

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be assigned before forwarding, otherwise the INavigationAware
            // cast finds nothing.
            DataContext = RegionContext.GetObservableContext(this).Value;
            OnNavigatedTo(_NavigationContext);
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            OnNavigatedFrom(_NavigationContext);
        }

        #endregion Events

        #region INavigationAware Impl.

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;
            // Defaults to true when the DataContext does not handle navigation, so the existing
            // view is reused.
            return (DataContext as INavigationAware)?.IsNavigationTarget(navigationContext) ?? true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;
            (DataContext as INavigationAware)?.OnNavigatedFrom(navigationContext);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _NavigationContext = navigationContext;
            (DataContext as INavigationAware)?.OnNavigatedTo(navigationContext);
        }

        #endregion INavigationAware Impl.
    }
}
