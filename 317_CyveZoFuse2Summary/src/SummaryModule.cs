using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse2.Summary.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;

namespace CyveZo.Fuse2.Summary;

/// <summary>
/// Prism module for the summary pages. It registers the navigation items and region views, and
/// holds static report settings shared across views.
/// </summary>
public class SummaryModule : IModule
{
	public const string SummaryNavigation = nameof(SummaryNavigation);
	public const string SummaryMainContent = nameof(SummaryMainContent);
	public const string SummaryContent = nameof(SummaryContent);
	public const string SummaryFooterContent = nameof(SummaryFooterContent);

	/// <summary>
	/// Numeric string IDs resolved through the string service. They are kept as given and not
	/// interpreted here.
	/// </summary>
	public const string FITTING_SUMMARY = "9567";
	public const string CLINICIAN_REPORT = "9568";
	public const string PATIENT_REPORT = "9569";
	public const string SUMMARY = "1993";

	private readonly IRegionManager _RegionManager;
	private readonly ICyveZoLogger _Logger;
	private readonly ISyneNia _SyneNia;
	private readonly IStringServiceManager _StringService;

	// Properties used only for retaining state
	public static string? CachedPDFSaveLocation { get; internal set; }
	public static string? CachedReportLanguageId { get; internal set; }
	public static bool CachedIsLargerFontChecked { get; internal set; }

	public SummaryModule(IRegionManager regionManager, ICyveZoLogger logger, ISyneNia syneNia, IStringServiceManager stringService)
	{
		_Logger = logger;
		_RegionManager = regionManager;
		_SyneNia = syneNia;
		_StringService = stringService;

		// Runs in the constructor, so the cached values are reset each time the module is
		// constructed.
		InitializeSettings();
	}

	/// <summary>
	/// The report service the summary's section and combined-report view models and the save's
	/// view models take: the summary report view model, one for the program.
	/// </summary>
	public void RegisterTypes(IContainerRegistry containerRegistry)
	{
		containerRegistry.RegisterSingleton<ISummaryReportService, SummaryReportViewModel>();
	}

	public void OnInitialized(IContainerProvider containerProvider)
	{
		// Configure the navigation for the summary page
		_SyneNia.SetupNavigationItem("Summary", () => NavigateMainContent(), "SummaryPageView");
		// Each item is paired with a view name, and its action routes through Navigate so the page
		// shell is loaded first.
		_SyneNia.SetupNavigationItem("FittingSummary", () => Navigate("FittingSummaryView"), "FittingSummaryView");
		_SyneNia.SetupNavigationItem("ClinicianReport", () => Navigate("ClinicianView"), "ClinicianView");
		_SyneNia.SetupNavigationItem("PatientReport", () => Navigate("PatientSummaryView"), "PatientSummaryView");
		_SyneNia.SetupNavigationItem("CombinedReport", () => Navigate("CombinedReportView"), "CombinedReportView");
		_SyneNia.SetupNavigationItem("SaveOptions", () => Navigate("SaveOptionsView"), "SaveOptionsView");

		// Register views to region
		_RegionManager.RegisterViewWithRegion("MainContent", typeof(SummaryPageView));
		// SaveOptionsView shares the SummaryMainContent region with the page main content and
		// replaces it there. It does not nest inside SummaryContent.
		_RegionManager.RegisterViewWithRegion(SummaryMainContent, typeof(SummaryPageMainContent));
		_RegionManager.RegisterViewWithRegion(SummaryContent, typeof(FittingSummaryView));
		_RegionManager.RegisterViewWithRegion(SummaryContent, typeof(ClinicianView));
		_RegionManager.RegisterViewWithRegion(SummaryContent, typeof(PatientSummaryView));
		_RegionManager.RegisterViewWithRegion(SummaryContent, typeof(CombinedReportView));
		_RegionManager.RegisterViewWithRegion(SummaryMainContent, typeof(SaveOptionsView));
		_RegionManager.RegisterViewWithRegion("CombinedReportListRegion", typeof(CombinedReportClinicianView));
		_RegionManager.RegisterViewWithRegion("CombinedReportListRegion", typeof(CombinedReportPatientView));
		_RegionManager.RegisterViewWithRegion("CombinedReportLayoutRegion", typeof(CombinedReportLayoutView));

		_Logger.Log($"{nameof(SummaryModule)} loaded successfully", Category.Info);
	}

	/// <summary>
	/// Navigates to a summary view. Only "SaveOptionsView" goes straight into SummaryMainContent;
	/// every other target needs SummaryPageMainContent loaded first, because SummaryContent exists
	/// only inside that view.
	/// </summary>
	private void Navigate(string target)
	{
		// Navigate view to be displayed on summary main content
		if (target.Equals("SaveOptionsView"))
		{
			_RegionManager
				.NavigateTo(target)
				.In(SummaryMainContent);

			return;
		}

		// Order matters: the inner region SummaryContent is not available until
		// SummaryPageMainContent is shown.
		_RegionManager
			.NavigateTo("SummaryPageMainContent") // load Summary Page Main Content
			.In(SummaryMainContent)					  // then load it to Summary Main Content
			.ThenTo(target)							  // then navigate to the target page
			.In(SummaryContent);					  // then load it Summary Content of Summary Page Main Content
	}

	private void NavigateMainContent()
	{
		// Loads the page shell into MainContent first so that the SummaryMainContent region exists
		// for the second step.
		_RegionManager
			.NavigateTo("SummaryPageView") // Navigate and Load Summary Page view
			.In("MainContent")		   // then load it to the main content
			.ThenTo("SummaryPageMainContent") // then navigate to Summary Page in main content
			.In(SummaryMainContent);				  // then load it into Summary Main Content
	}

	private void InitializeSettings()
	{
		CachedPDFSaveLocation = string.Empty;
		// Null-conditional, so the language is left null when no string service was injected.
		CachedReportLanguageId = _StringService?.Language;
		CachedIsLargerFontChecked = false;
	}
}
