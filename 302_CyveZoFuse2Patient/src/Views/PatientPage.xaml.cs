/*
 * Page that holds the PatientMainContent region and hands every navigation confirmation to the
 * shared CheckIsNavigationVetoed helper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.Patient.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Patient.Views;

public partial class PatientPage : ContentPresenter, IRegionsContainer, IConfirmNavigationRequest
{
    /// <summary>
    /// Defaults to true here, while DataLoggingView leaves it false.
    /// </summary>
    public bool NotAutoPopulate { get; set; } = true;

    public PatientPage() : this(null)
    {
    }

    public PatientPage(PatientPageViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }

    public bool IsPopulated { get; set; }

    /// <summary>
    /// A new list is built on each read, so edits to a returned list don't carry over to later
    /// reads.
    /// </summary>
    public IList<string> Regions => new List<string>()
    {
        "PatientMainContent"
    };

    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // Whether navigation continues, and when the callback runs, is left to the helper.
        this.CheckIsNavigationVetoed(navigationContext, continuationCallback);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext) { }
    public void OnNavigatedTo(NavigationContext navigationContext) { }
}
