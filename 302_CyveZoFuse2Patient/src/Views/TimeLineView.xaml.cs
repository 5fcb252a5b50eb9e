/*
 * Time line view code-behind that sets its view model as data context and takes part in Prism
 * navigation without ever blocking it.
 */
using System;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Patient.ViewModels.TimeLine;

namespace CyveZo.Fuse2.Patient.Views;

public partial class TimeLineView : IConfirmNavigationRequest
{


    public TimeLineView() : this(null)
    {
    }

    public TimeLineView(TimeLineViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }

    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // Approves every request at once, and a null callback is skipped.
        continuationCallback?.Invoke(true);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // True lets Prism reuse this instance for every request to this view.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }
}
