/*
 * Decides whether navigation away from the profile view may continue. It may prompt about fitting
 * and about saving prescribed first-fit data. When the target is the fitting page, it applies
 * prescribed first-fit changes before letting navigation go on. The outcome is gathered in one
 * flag and passed to the continuation callback once, either after the apply or at the end. On
 * arrival it clears the frequent environments changed flag.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.Patient.ViewModels.Profile;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Patient.Views;

public partial class ProfileView : IConfirmNavigationRequest
{
    private const string _FittingPage = "FittingPage";

    private readonly ProfileViewModel _ViewModel;
    private readonly ISyneNia _SyneNia;

    public ProfileView() : this(null, null)
    {
    }
    public ProfileView(ProfileViewModel viewModel, ISyneNia syneNia)
    {
        DataContext = viewModel;

        _ViewModel = viewModel;
        _SyneNia = syneNia;

        InitializeComponent();
    }
    public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        ExecuteConfirmNavigationRequest(navigationContext, continuationCallback).Await();
    }

    private async Task ExecuteConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
    {
        // Starts true, so a request whose target is ProfileView itself goes on with no prompt.
        bool shouldConitnue = true;
        bool isActionExecuted = false;

        // One callback serves both exit paths and reads the flag as it stands when it runs.
        Action action = () =>
        {
            continuationCallback?.Invoke(shouldConitnue);
        };

        if (string.Equals(navigationContext?.Uri?.OriginalString, nameof(ProfileView), StringComparison.Ordinal) == false)
        {
            if (_ViewModel != null && _ViewModel.ProfilePreferencesViewModel is { } profileVM)
            {
                // A refusal here stops navigation and skips any later prompt.
                shouldConitnue = await profileVM.PromptForFitting();
            }
            // The && skips the save prompt once the fitting prompt has refused, and the fitting
            // page and PatientPage never get this prompt.
            if (_ViewModel != null && (!string.Equals(navigationContext?.Uri?.OriginalString, _FittingPage, StringComparison.Ordinal) && !string.Equals(navigationContext?.Uri?.OriginalString, "PatientPage", StringComparison.Ordinal)) && _ViewModel.PrescribedFirstFitViewModel is { } prescribedFirstFitVM)
            {
                shouldConitnue = shouldConitnue && await prescribedFirstFitVM.ShouldPromptToSaveData();
            }

            if (_ViewModel != null && string.Equals(navigationContext?.Uri?.OriginalString, _FittingPage, StringComparison.Ordinal) && _ViewModel.PrescribedFirstFitViewModel is { } prescribedFirstFitVm)
            {
                // The apply finishes before the callback runs, and the callback is run on the UI
                // thread through the dispatcher.
                await prescribedFirstFitVm.ApplyPrescribedFirstFitChanges();
                isActionExecuted = true;
                Application.Current.Dispatcher.Invoke(action);
            }
        }

        // If the apply has finished, the callback has run already and is not run again; otherwise
        // it runs here.
        if (isActionExecuted == false)
        {
            action();
        }

    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Reset on every arrival, including reuse of this instance, since IsNavigationTarget
        // always returns true.
        if (((DataContext as ProfileViewModel)?.ProfilePreferencesViewModel) is { } profileVM)
        {
            profileVM.IsFrequentEnvironmentsChanged = false;
        }
    }
}
