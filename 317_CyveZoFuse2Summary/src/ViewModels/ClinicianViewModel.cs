/*
 * Clinician report page that wraps the summary report view model, marks it as the clinician report
 * type and forwards both synchronous and asynchronous initialization to it. Preferences are saved
 * each time the page is navigated away from. Disposing the page also disposes the wrapped report
 * view model.
 */
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class ClinicianViewModel : BaseViewModel, INavigationAware
{
    private IPreferenceService _PreferenceService;

    public SummaryReportViewModel SummaryReportViewModel { get; set; }

	public ClinicianViewModel(SummaryReportViewModel clinicianSummaryReportViewModel,
        IPreferenceService preferenceService)
		: base(null, null)
	{
        this.SummaryReportViewModel = clinicianSummaryReportViewModel;
        _PreferenceService = preferenceService;
	}

	public override void Initialize()
	{
		// The guard makes a repeat call leave the report type and the report view model's
		// initialization untouched.
		if (IsInitialized)
			return;

            base.Initialize();

            SummaryReportViewModel.SummaryReportType = SummaryReportType.Clinician;
            SummaryReportViewModel.Initialize();

            IsInitialized = true;
    }

	public override async Task InitializeAsync()
	{
		await base.InitializeAsync();

		await SummaryReportViewModel.InitializeAsync();
	}

	public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _PreferenceService.SavePreferences();
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
	}

	/// <summary>
	/// Returning true lets Prism reuse this existing instance instead of creating a new view when
	/// navigating here.
	/// </summary>
	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		return true;
	}

	public override void Dispose()
	{
        SummaryReportViewModel?.Dispose();
		base.Dispose();
	}
}
