/*
 * Binds the patient summary view model as both DataContext and Tag, and lets Prism drop the view
 * from its region when it is deactivated. Tag carries the view model to the Loaded handler, which
 * initializes it, and to the Unloaded handler, which disposes it. Navigation hooks show a wait
 * cursor on leaving and an arrow again after arriving.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class PatientSummaryView : INavigationAware, IRegionMemberLifetime
    {
        public PatientSummaryView() 
            : this(viewModel:null)
        {
        }

        public PatientSummaryView(PatientSummaryViewModel viewModel)
        {
            DataContext = viewModel;
            // Set so the Loaded and Unloaded handlers below can reach the view model without
            // casting DataContext.
            Tag = viewModel;
            InitializeComponent();
        }

        public bool KeepAlive => false;

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Set cursor to wait cursor
            Mouse.SetCursor(Cursors.Wait);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The arrow is restored at Loaded priority, after layout of the newly shown content.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.SetCursor(Cursors.Arrow);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private async void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            if (Tag is ILazyInitializable lazy)
            {
                lazy.Initialize();
                // InitializeAsync is awaited only after the synchronous Initialize returns; as an
                // async void handler, Loaded does not wait for it.
                await lazy.InitializeAsync();
            }
        }

        /// <summary>
        /// Disposes the view model held in Tag, if it implements IDisposable.
        /// </summary>
        private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            (Tag as IDisposable)?.Dispose();
        }
    }
}
