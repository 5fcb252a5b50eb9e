/*
 * Code-behind for a Prism region view. It initializes its view model lazily when loaded and
 * disposes it when unloaded. It shows a wait cursor on navigating away and restores the arrow
 * after navigating in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Regions;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Summary.Views;

public partial class ClinicianView : ContentPresenter, INavigationAware, IRegionMemberLifetime
{
	#region Constructors

	public ClinicianView() : this(null) {}

	public ClinicianView(ClinicianViewModel viewModel)
	{
		DataContext = viewModel;
		
		// Tag holds the reference the Loaded and Unloaded handlers test. Through the parameterless
		// constructor both DataContext and Tag are null, so those handlers do nothing.
		Tag = viewModel;
		InitializeComponent();
	}

	#endregion
		


    public bool KeepAlive => false;


    #region Interface - INavigationAware -
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Returning true lets Prism reuse this existing instance for any navigation request to
        // this view.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        Mouse.SetCursor(Cursors.Wait);
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Queued at Loaded priority so the arrow returns only after pending layout and loading
        // work on the dispatcher has run.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
		{
			Mouse.SetCursor(Cursors.Arrow);
		});
    }

    #endregion



    #region Eventhandling

    private async void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
    {
		// Synchronous Initialize runs first, then InitializeAsync is awaited. Because the handler
		// is async void, an exception from either surfaces on the dispatcher.
		if (Tag is ILazyInitializable lazyLoadedViewModel)
        {
            //  Load on UI
			lazyLoadedViewModel.Initialize();

			//  Load on Background
			await lazyLoadedViewModel.InitializeAsync();
		}
    }

    private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
    {
		if (Tag is IDisposable disposableViewModel)
		{
			disposableViewModel.Dispose();
		}
	}

    #endregion
}
