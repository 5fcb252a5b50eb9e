/*
 * Hosts the combined report in a ContentPresenter, with its view model as DataContext. Prism
 * navigation hooks show a wait cursor when the view is left and an arrow again after navigation
 * arrives. The view declares two named regions and is dropped from its region once deactivated. On
 * load, whatever object Tag holds is initialized if it is an ILazyInitializable, and on unload it
 * is disposed if it is an IDisposable.
 */
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class CombinedReportView : ContentPresenter, INavigationAware, IRegionMemberLifetime, IRegionsContainer
    {
        public CombinedReportView() 
            : this(viewModel: null)
        {
        }

        public CombinedReportView(CombinedReportViewModel viewModel)
        {
            DataContext = viewModel;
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
            // Queued at Loaded priority, so the arrow returns only after the dispatcher has
            // handled layout and loading of the new content.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.SetCursor(Cursors.Arrow);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }



        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }
        /// <summary>
        /// A new list is built on every read, so changes a caller makes to it do not carry over to
        /// later reads.
        /// </summary>
        public IList<string> Regions => new List<string> { "CombinedReportListRegion", "CombinedReportLayoutRegion" };



        private async void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            if (Tag is ILazyInitializable lazy)
            {
                lazy.Initialize();
                // Initialize runs to completion first and InitializeAsync is awaited after it;
                // because the handler is async void, raising Loaded does not wait for it.
                await lazy.InitializeAsync();
            }
        }

        private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            (Tag as IDisposable)?.Dispose();
        }
    }
}
