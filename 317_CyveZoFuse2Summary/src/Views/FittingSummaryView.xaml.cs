/*
 * Binds the fitting summary view model as DataContext and lets Prism drop the view from its region
 * when it is deactivated. It shows a wait cursor when the view is left, and an arrow again once
 * navigation to it completes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class FittingSummaryView : INavigationAware, IRegionMemberLifetime
    {
        public FittingSummaryView() 
            : this(viewModel:null)
        {
        }

        public FittingSummaryView(FittingSummaryViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool KeepAlive => false;

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for any navigation request while it is
            // still in the region.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Set cursor to wait cursor
            Mouse.SetCursor(Cursors.Wait);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Deferred to Loaded priority so the arrow appears only after the dispatcher has
            // finished layout and loading.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.SetCursor(Cursors.Arrow);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }
}
