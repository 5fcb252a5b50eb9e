/*
 * Holds the print settings of the combined report panel (section, language and larger font) and
 * uses the report service to build the report as a FixedDocument, either shown in a preview dialog
 * or rendered hidden and saved as a PDF through the XPS-to-PDF runner. Initialize restores
 * settings from SummaryModule's static caches and the report service, and Dispose writes them
 * back. Each change of ReportPrintType is saved to the service and published as
 * CombinedReportSettingsEvent. Prism events update the section flags and print type and drop the
 * cached document so the next command builds it again. Initialize must run after construction,
 * since event subscriptions are made there and removed in Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// The base constructor fixes this view model to the combined report type and to both ear
    /// sides.
    /// </summary>
    public class CombinedReportPrintViewModel : SectionContentListViewModel
    {
        /// <summary>
        /// Upper limits for the preview dialog size; PreviewReportExec uses the smaller of each
        /// limit and 90% of the screen work area.
        /// </summary>
        private const double DIALOG_PARAMETER_HEIGHT = 600.00;
        private const double DIALOG_PARAMETER_WIDTH = 800.00;

        private readonly IConfigMan _ConfigMan;
        private readonly IEventAggregator _EventAggregator;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        private readonly ISummaryReportService _SummaryReportService;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly XpsToPdfRunner _XpsToPdfRunner;
        private bool _IsIgnoreLanguageChange;
        /// <summary>
        /// Filled by CachePreviousValues just before each report generation.
        /// </summary>
        private PreferenceValueWithName _PreviousSelectedLanguage;
        private SummaryReportSubType _PreviousReportPrintType;
        private bool _PreviousIsLargerFontChecked;
        /// <summary>
        /// PreferenceValue whose Id matches StringService.Language, or null when the language
        /// collection has no such entry; sent as the SessionLanguage dialog parameter.
        /// </summary>
        private PreferenceValue _SessionLanguage;
        /// <summary>
        /// The most recently generated report; several handlers clear it and set it to null so that
        /// the next preview or download builds a new one.
        /// </summary>
        private FixedDocument _XpsReportDocument;
        /// <summary>
        /// Set after each generation so that the next AfterLanguageChange event is skipped once;
        /// the handler then resets it.
        /// </summary>
        private bool _IsClosingPreview = false;

        public ICommand DownloadReportCmd { get; private set; }

        public ICommand PreviewReportCmd { get; private set; }

        public ICommand OpenEmailClientCmd { get; private set; }

        private bool _IsGeneratingReport = false;

        /// <summary>
        /// True while a preview or download is running; it also stops language change events from
        /// re-initializing the language list.
        /// </summary>
        public bool IsGeneratingReport
        {
            get => _IsGeneratingReport;
            set => SetProperty(ref _IsGeneratingReport, value);
        }

        private bool _HasDataToShow = false;
        /// <summary>
        /// Computed by GetHasDataToShow; its own setter does not recompute it, so the section flag
        /// and print type setters push the new value.
        /// </summary>
        public bool HasDataToShow
        {
            get => _HasDataToShow;
            set => SetProperty(ref _HasDataToShow, value);
        }

        private bool _HasClinicianSections = false;

        public bool HasClinicianSections
        {
            get => _HasClinicianSections;
            set
            {
                // SetProperty returns true only when the value actually changed, so HasDataToShow
                // is recomputed only on a real change.
                if (SetProperty(ref _HasClinicianSections, value))
                {
                    HasDataToShow = GetHasDataToShow();
                }
            }
        }

        private bool _HasPatientSections = false;

        public bool HasPatientSections
        {
            get => _HasPatientSections;
            set
            {
                if (SetProperty(ref _HasPatientSections, value))
                {
                    HasDataToShow = GetHasDataToShow();
                }
            }
        }

        private SummaryReportSubType _ReportPrintType;

        public SummaryReportSubType ReportPrintType
        {
            get => _ReportPrintType;
            set
            {
                // Persisting and publishing happen only on a real change, which also stops the
                // class's own CombinedReportSettingsEvent from looping back through
                // OnReportSettingsChanged.
                if (SetProperty(ref _ReportPrintType, value))
                {
                    PersistReportPrintType();
                    HasDataToShow = GetHasDataToShow();
                }
            }
        }

        private ObservableCollection<PreferenceValueWithName> _LanguageCollection;

        /// <summary>
        /// InitializeLanguage replaces this with a new instance when the language preference has
        /// values; SortLanguages reorders it in place.
        /// </summary>
        public ObservableCollection<PreferenceValueWithName> LanguageCollection
        {
            get => _LanguageCollection;
            set => SetProperty(ref _LanguageCollection, value);
        }

        private PreferenceValueWithName _SelectedLanguage;

        /// <summary>
        /// Its PreferenceValue Id becomes the ReportLanguage dialog parameter and is stored in
        /// SummaryModule.CachedReportLanguageId on Dispose.
        /// </summary>
        public PreferenceValueWithName SelectedLanguage
        {
            get => _SelectedLanguage;
            set => SetProperty(ref _SelectedLanguage, value);
        }

        private bool _IsLargerFontChecked;

        public bool IsLargerFontChecked
        {
            get => _IsLargerFontChecked;
            set => SetProperty(ref _IsLargerFontChecked, value);
        }

        private string _PrintButtonText;

        /// <summary>
        /// The dialogs receive the backing fields, not these properties, and
        /// InitializeOriginalStrings writes the fields directly without raising change
        /// notification.
        /// </summary>
        public string PrintButtonText
        {
            get => _PrintButtonText;
            set => SetProperty(ref _PrintButtonText, value);
        }

        private string _CloseButtonText;

        public string CloseButtonText
        {
            get => _CloseButtonText;
            set => SetProperty(ref _CloseButtonText, value);
        }

        private string _ReportTitleText;

        public string ReportTitleText
        {
            get => _ReportTitleText;
            set => SetProperty(ref _ReportTitleText, value);
        }

        /// <summary>
        /// Only the commands and the button and title strings are set up here; settings and event
        /// subscriptions wait for Initialize.
        /// </summary>
        public CombinedReportPrintViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            ISummaryReportService summaryReportService,
            IPreferenceService preferenceService,
            IConfigMan configMan,
            IFittingAPISessionPropertiesHandler sessionProperties,
            ICyveZoLogger logger,
            IEventAggregator eventAggregator,
            XpsToPdfRunner xpsToPdfRunner) : base(stringService, cyvezoDialogService, SummaryReportType.CombinedReport, EarSide.Both)
        {
            _EventAggregator = eventAggregator;
            _SessionProperties = sessionProperties;
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _XpsToPdfRunner = xpsToPdfRunner;
            _SummaryReportService = summaryReportService;

            InitializeCommands();
            InitializeOriginalStrings();
        }

        #region ISummaryReportViewModel

        public override void Initialize()
        {
            base.Initialize();

            // Registers the IDs of the nested RunTimeStringIDs class so GetString can resolve
            // them.
            AddStrings(typeof(RunTimeStringIDs));
            // Runs before SubscribeToEvents, so the CombinedReportSettingsEvent published while
            // ReportPrintType is set here does not reach this instance's handler.
            InitializeSettings();
            SubscribeToEvents();
        }

        private void InitializeSettings()
        {
            //default values based on the session language
            InitializeLanguage(false);

            // Falls back to Both when the service returns no settings; the setter persists and
            // publishes only if the value differs from the current one.
            ReportPrintType = _SummaryReportService.GetPrintSettings(false)?.PrintSection ?? SummaryReportSubType.Both;
            IsLargerFontChecked = SummaryModule.CachedIsLargerFontChecked;
        }

        public override void Dispose()
        {
            // Runs before unsubscribing, so the republished print type reaches this instance's own
            // handler, but because the value is the same nothing changes.
            SetCachedSettings();
            UnsubscribeToEvents();
            base.Dispose();
        }

        private void SetCachedSettings()
        {
            // Stores null when no language is selected, so the next InitializeLanguage(false)
            // falls back to the session language.
            SummaryModule.CachedReportLanguageId = SelectedLanguage?.PreferenceValue?.Id;
            SummaryModule.CachedIsLargerFontChecked = IsLargerFontChecked;
            PersistReportPrintType();
        }

        #endregion ISummaryReportViewModel

        #region Commands

        private void InitializeCommands()
        {
            // The command parameter is ignored; each command awaits its own async method, and the
            // automation ID labels the action for the analytics command.
            DownloadReportCmd = new AnalyticsDelegateCommand<object>(async p => await GenerateAndDownloadExec(), SummaryAutomationIds.DownloadReportAction);
            PreviewReportCmd = new AnalyticsDelegateCommand<object>(async p => await PreviewReportExec(), SummaryAutomationIds.PreviewReportAction);
            OpenEmailClientCmd = new AnalyticsDelegateCommand(OnOpenEmailClient, SummaryAutomationIds.OpenEmailAction);
        }

        private void InitializeOriginalStrings()
        {
            // Writing the fields directly raises no PropertyChanged; the values reach the UI only
            // through the dialog parameters built at generation time.
            _CloseButtonText = GetString(RunTimeStringIDs.CLOSE_BUTTON).StringValue;
            _PrintButtonText = GetString(RunTimeStringIDs.PRINT_BUTTON).StringValue;
            _ReportTitleText = GetString(RunTimeStringIDs.PRINT_PREVIEW).StringValue;
        }

        /// <summary>
        /// Clinician or Patient checks only its own flag, and any other type needs either flag; for
        /// example, Clinician with only patient sections gives false, while Both gives true.
        /// </summary>
        private bool GetHasDataToShow()
        {
            if (ReportPrintType == SummaryReportSubType.Clinician)
            {
                return HasClinicianSections;
            }
            if (ReportPrintType == SummaryReportSubType.Patient)
            {
                return HasPatientSections;            
            }
            return (HasPatientSections || HasClinicianSections);
        }

        /// <summary>
        /// Open our email client with the patient's email address
        /// </summary>
        private void OnOpenEmailClient()
        {
            // A null patient email gives a bare "mailto:" URI, and UseShellExecute is required so
            // the OS opens the URI in the default mail handler; any failure is logged and not
            // rethrown.
            try
            {
                string toEmail = _SessionProperties.Patient.Email ?? string.Empty;
                System.Diagnostics.Process.Start(new ProcessStartInfo($"mailto:{toEmail}") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }

        private async Task PreviewReportExec()
        {
            // Set first because the PrintPreview dialog parameter below is read from this
            // property, so it is true for preview.
            _SummaryReportService.ReportGenerationType = ReportGenerationType.Previewing;

            // This will force the content to refresh the generated report.
            if (_XpsReportDocument != null)
            {
                // Detaches the previous document's content, data context and binding group before
                // dropping the reference, so the service produces a fresh report.
                _XpsReportDocument.ClearChildren();
                _XpsReportDocument.DataContext = null;
                _XpsReportDocument.BindingGroup = null;
                _XpsReportDocument = null;
            }

            // Also suppresses StringService_AfterLanguageChange while the await below is pending.
            IsGeneratingReport = true;
            
            CachePreviousValues();

            var generatedReportTitle = GetGeneratedReportTitle();

            // Example: a 1280x720 work area gives min(800, 1152) = 800 wide and min(600, 648) =
            // 600 high, while a 1024x600 area gives 800 by 540.
            double width = Math.Min(DIALOG_PARAMETER_WIDTH, SystemParameters.WorkArea.Width * 0.9);
            double height = Math.Min(DIALOG_PARAMETER_HEIGHT, SystemParameters.WorkArea.Height * 0.9);

            // Language IDs fall back to StringService.Language when no language is selected or no
            // session language was found.
            var dialogParameters = new DialogParameters
            {
				{ "Title", GetString(generatedReportTitle) },
                { "IgnoreBlur", true },
                { "DialogId", "ReportDialog" },
                { "Width", width },
                { "Height", height },
                { "ReportLanguage", _SelectedLanguage?.PreferenceValue.Id ?? StringService.Language },
                { "SessionLanguage", _SessionLanguage?.Id ?? StringService.Language },
                { "ReportType", ReportPrintType },
                { "ReportLargeFont", IsLargerFontChecked },
                { "ReportNoFontChange", false },
                { "PrintPreview", _SummaryReportService.ReportGenerationType == ReportGenerationType.Previewing },
                { "CloseButtonText", _CloseButtonText },
                { "PrintButtonText", _PrintButtonText },
                { "ReportTitleText", _ReportTitleText }
            };

            // A null window name is passed for preview, while download passes the hidden renderer
            // window. After the await the busy flag is cleared and the next language change event
            // is marked to be skipped.
            _XpsReportDocument = await _SummaryReportService.GenerateReportToXps(ReportPrintType, ReportGenerationType.Previewing, dialogParameters, null);
            IsGeneratingReport = false;
            _IsClosingPreview = true;
        }

        /// <summary>
        /// Generates the report into Xps and prepares it to be saved as a Pdf.
        /// </summary>
        private async Task GenerateAndDownloadExec()
        {
            // Downloading makes the PrintPreview parameter below false; unlike preview, no size
            // limits or ReportNoFontChange entry are sent.
            _SummaryReportService.ReportGenerationType = ReportGenerationType.Downloading;

            // Need to remove the Xaml reports here as there is a bug with hiding to window instead of clearing it.
            // Clearing causes exceptions with tearing down the window bindings when opening the next window.
            // This will force the content to refresh the generated report.
            if (_XpsReportDocument != null)
            {
                _XpsReportDocument.ClearChildren();
                _XpsReportDocument.DataContext = null;
                _XpsReportDocument.BindingGroup = null;
                _XpsReportDocument = null;
            }

            IsGeneratingReport = true;

            CachePreviousValues();

            var generatedReportTitle = GetGeneratedReportTitle();

            var dialogParameters = new DialogParameters
            {
				{ "Title", GetString(generatedReportTitle) },
                { "IgnoreBlur", true },
                { "DialogId", "ReportDialog" },
                { "ReportLanguage", _SelectedLanguage?.PreferenceValue.Id ?? StringService.Language },
                { "SessionLanguage", _SessionLanguage?.Id ?? StringService.Language },
                { "ReportType", ReportPrintType },
                { "ReportLargeFont", IsLargerFontChecked },
                { "PrintPreview", _SummaryReportService.ReportGenerationType == ReportGenerationType.Previewing },
                { "CloseButtonText", _CloseButtonText },
                { "PrintButtonText", _PrintButtonText },
                { "ReportTitleText", _ReportTitleText }
            };

            // The report is rendered in the named hidden window rather than in a visible preview.
            _XpsReportDocument = await _SummaryReportService.GenerateReportToXps(ReportPrintType, ReportGenerationType.Downloading, dialogParameters, "HiddenRendererDialogWindow");

            // If all is ok, prepare Xps for Pdf conversion.
            if (_XpsReportDocument != null)
            {
                await SaveReportAsPdfFile();
            }

            IsGeneratingReport = false;
            _IsClosingPreview = true;
        }

        #endregion Commands

        #region Language/Size

        private void CachePreviousValues()
        {
            _PreviousSelectedLanguage = SelectedLanguage;
            _PreviousReportPrintType = ReportPrintType;
            _PreviousIsLargerFontChecked = IsLargerFontChecked;
        }
        #endregion

        /// <summary>
        /// Example: when a preview has just closed, the first event only resets _IsClosingPreview,
        /// and a later event calls InitializeLanguage(true) unless generation is running.
        /// </summary>
        private void StringService_AfterLanguageChange(object sender, EventArgs e)
        {
            // Ignore this event while a preview is closing or a report is being generated
            if (!_IsClosingPreview && !IsGeneratingReport)
            {
                InitializeLanguage(true);
            }

            // Reset on every call, so at most one event is skipped after each generation.
            _IsClosingPreview = false;
        }

        private async Task SaveReportAsPdfFile()
        {
            string folderSaved = string.Empty;
            // Starts in the last folder the user saved to, or in the Downloads folder when nothing
            // has been cached yet.
            string saveReportOrigDirectory = string.IsNullOrEmpty(SummaryModule.CachedPDFSaveLocation) ? NativeMethods.GetDownloadsFolder() : SummaryModule.CachedPDFSaveLocation;

            Action<SaveFileDialog> setup = s =>
            {
                s.InitialDirectory = saveReportOrigDirectory;
                s.Title = GetString(RunTimeStringIDs.SAVE_DIALOG_TITLE).ToString();
                // Produces names such as "Clinician_PatientId42_" followed by the local time
                // formatted as yyyy-MM-dd-HH-mm-ss with invariant culture, so the digits do not
                // depend on the UI culture.
                s.FileName = $"{ReportPrintType}_PatientId{_SessionProperties.Patient.PatientId}_{DateTime.UtcNow.ToLocalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}".Trim();
            };

            // Converts the current document to XPS bytes; a null result means no save dialog is
            // shown and nothing is written.
            var xpsBytes = XpsToPdfRunner.FixedDocumentToXpsBytes(_XpsReportDocument, _Logger);

            if (xpsBytes != null)
            {
                // Run receives the dialog setup action and returns the folder the user chose;
                // empty means nothing was saved.
                var selectedDir = await _XpsToPdfRunner.Run(xpsBytes, setup);
                folderSaved = selectedDir;

                // The comparison is ordinal, so a folder differing only in letter case also
                // replaces the cached location.
                if (!string.IsNullOrEmpty(folderSaved) && !string.Equals(folderSaved, saveReportOrigDirectory, StringComparison.Ordinal))
                {
                    SummaryModule.CachedPDFSaveLocation = folderSaved;
                }

                xpsBytes = null;
            }
        }

        #region Utilities

        /// <summary>
        /// Both preview and download use the print preview string ID as the dialog title.
        /// </summary>
        private string GetGeneratedReportTitle()
        {
            return RunTimeStringIDs.PRINT_PREVIEW;
        }

        /// <summary>
        /// When useSessionLanguage is false, a cached report language wins; when it is true, the
        /// selection follows the session language and the button and title strings are reloaded.
        /// </summary>
        private void InitializeLanguage(bool useSessionLanguage)
        {
            var langPreference = _PreferenceService.GetPreference("Language");

            // The collection is rebuilt only when the preference has values; otherwise the
            // previous collection, which may be null, is kept.
            if (langPreference != null && langPreference.Values != null && langPreference.Values.Count > 0)
            {
                LanguageCollection = new ObservableCollection<PreferenceValueWithName>();
                langPreference.Values.ForEach(v => LanguageCollection.Add(new PreferenceValueWithName(v, StringService)));
            }
            _SessionLanguage = LanguageCollection?.FirstOrDefault(v => v.PreferenceValue.Id == StringService.Language)?.PreferenceValue;
            // A non-empty preference value that matches an entry moves that entry to the front of
            // the list.
            if (!string.IsNullOrEmpty(langPreference?.Value))
            {
                var defaultLang = LanguageCollection?.FirstOrDefault(v => v.PreferenceValue.Id == langPreference.Value);
                if (defaultLang != null)
                {
                    SortLanguages(defaultLang);
                }
            }

            // Example: cached "de" and session "en" with useSessionLanguage false selects the "de"
            // entry, or null if "de" is not listed; when true, or when nothing is cached, the "en"
            // entry is selected.
            SelectedLanguage =
                !useSessionLanguage && !string.IsNullOrEmpty(SummaryModule.CachedReportLanguageId)
                ? (_SessionLanguage?.Id == SummaryModule.CachedReportLanguageId) ?
                LanguageCollection.FirstOrDefault(v => v.PreferenceValue.Id == _SessionLanguage.Id)
                : LanguageCollection?.FirstOrDefault(v => v.PreferenceValue.Id == SummaryModule.CachedReportLanguageId)
                : LanguageCollection?.FirstOrDefault(v => v.PreferenceValue.Id == _SessionLanguage?.Id);

            if (useSessionLanguage)
            {
                // Reloads the strings so the dialogs built later use the new session language.
                InitializeOriginalStrings();
            }
        }

        /// <summary>
        /// Example: [fr, de, en] with default en becomes [en, de, fr], with the rest ordered by Id.
        /// The collection is refilled in place, so bindings keep the same instance; if the default
        /// is not in the list, nothing changes.
        /// </summary>
        private void SortLanguages(PreferenceValueWithName defaultLanguage)
        {
            if (LanguageCollection?.Remove(defaultLanguage) ?? false)
            {
                ObservableCollection<PreferenceValueWithName> sortedByCulture = new ObservableCollection<PreferenceValueWithName>();
                sortedByCulture.Add(defaultLanguage);
                sortedByCulture.AddRange(LanguageCollection.OrderBy(l => l.PreferenceValue.Id));
                LanguageCollection.Clear();
                LanguageCollection.AddRange(sortedByCulture);
            }
        }

        private void PersistReportPrintType()
        {
            // Reads the backing field, which already holds the new value when the setter calls
            // this.
            var printSettings = new ReportPrintSettings(_ReportPrintType);

            _SummaryReportService.SetPrintSettings(printSettings);
            // The null-conditional calls mean the service is still updated when no event
            // aggregator or event is available.
            _EventAggregator?.GetEvent<CombinedReportSettingsEvent>()?.Publish(printSettings);
        }
        #endregion

        #region Events
        /// <summary>
        /// Each subscription made here must be matched in UnsubscribeToEvents, which Dispose calls.
        /// </summary>
        private void SubscribeToEvents()
        {
            StringService.AfterLanguageChange += StringService_AfterLanguageChange;

            if (_EventAggregator != null)
            {
                // When combined report is open and the flags have changed in other reports, force a className and display change.
                _EventAggregator.GetEvent<CombinedReportHasClinicianSectionsEvent>().Subscribe(OnHasClinicianDataChanged);
                _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>().Subscribe(OnHasPatientDataChanged);

                // When other screens are clicked from within the combined report, it should refresh the views.
                _EventAggregator.GetEvent<CombinedReportRefreshEvent>().Subscribe(OnSelectionSectionChanged);

                // When repara/diag report printer panel changes the settings, it should refresh this view.
                _EventAggregator.GetEvent<CombinedReportSettingsEvent>().Subscribe(OnReportSettingsChanged);
            }
        }

        private void UnsubscribeToEvents()
        {
            StringService.AfterLanguageChange -= StringService_AfterLanguageChange;

            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CombinedReportHasClinicianSectionsEvent>().Unsubscribe(OnHasClinicianDataChanged);
                _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>().Unsubscribe(OnHasPatientDataChanged);
                _EventAggregator.GetEvent<CombinedReportRefreshEvent>().Unsubscribe(OnSelectionSectionChanged);
                _EventAggregator.GetEvent<CombinedReportSettingsEvent>().Unsubscribe(OnReportSettingsChanged);
            }
        }

        /// <summary>
        /// Ideally we shouldn't use local variables if we are already using Prism events. But this event should
        /// refreh our local property without the flicker in the UI.
        /// </summary>
        private void OnSelectionSectionChanged(CombinedReportRefreshEventData data)
        {
            // Only the RefreshSelections action rereads the print type from the service; other
            // actions can still drop the document below.
            if (data.ActionType == CombinedReportActionType.RefreshSelections)
            {
                var printSettings = _SummaryReportService.GetPrintSettings(false);
                if (printSettings != null)
                {
                    ReportPrintType = printSettings.PrintSection;
                }
            }

            // Will force the content to refresh the generated report.
            if (_XpsReportDocument != null && (ReportPrintType == SummaryReportSubType.Both || ReportLayoutChanged(data)))
            {
                _XpsReportDocument.ClearChildren();
                _XpsReportDocument.DataContext = null;
                _XpsReportDocument.BindingGroup = null;
                _XpsReportDocument = null;
            }
        }

        private void OnReportSettingsChanged(ReportPrintSettings reportPrintSettings)
        {
            // Null settings are ignored, and an unchanged section is a no-op because of the
            // setter's change check.
            if (reportPrintSettings != null)
            {
                ReportPrintType = reportPrintSettings.PrintSection;
            }
        }

        private bool ReportLayoutChanged(CombinedReportRefreshEventData data)
        {
            // Example: a Clinician section refresh with print type Clinician returns true, while
            // the same refresh with print type Patient returns false.
            return (data != null && data.SectionType == SectionType.Clinician && ReportPrintType == SummaryReportSubType.Clinician)
                || (data?.SectionType == SectionType.Patient && ReportPrintType == SummaryReportSubType.Patient);
        }

        /// <summary>
        /// Ideally we shouldn't use local variables if we are already using Prism events. But this event should
        /// refreh our local property without the flicker in the UI.
        /// </summary>
        private void OnHasClinicianDataChanged(CombinedReportHasClinicianSectionsEventData data)
        {
            // A null payload counts as having data, which keeps the report shown rather than
            // hiding it.
            HasClinicianSections = data?.HasData ?? true;

            // This will force the content to refresh the generated report.
            if (_XpsReportDocument != null)
            {
                _XpsReportDocument.ClearChildren();
                _XpsReportDocument.DataContext = null;
                _XpsReportDocument.BindingGroup = null;
                _XpsReportDocument = null;
            }                
        }

        /// <summary>
        /// Ideally we shouldn't use local variables if we are already using Prism events. But this event should
        /// refreh our local property without the flicker in the UI.
        /// </summary>
        private void OnHasPatientDataChanged(CombinedReportHasPatientSectionsEventData data)
        {
            // A null payload counts as having data, the same as in the clinician handler.
            HasPatientSections = data?.HasData ?? true;

            // This will force the content to refresh the generated report.
            if (_XpsReportDocument != null)
            {
                _XpsReportDocument.ClearChildren();
                _XpsReportDocument.DataContext = null;
                _XpsReportDocument.BindingGroup = null;
                _XpsReportDocument = null;
            }
        }
        #endregion

        /// <summary>
        /// String resource IDs resolved through GetString; Initialize registers them with the
        /// string service through AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string CLINICIAN_ADDRESS = "3138";
            public const string CLINICIAN_INFO = "3154";
            public const string CLINICIAN_NAME = "3003";
            public const string CLINICIAN_PHONE = "1483";
            public const string DOWNLOAD_REPORT = "11074";
            public const string EMAIL_REPORT = "11075";            
            public const string LARGER_FONT = "11076";
            public const string PRINT = "2936";            
            public const string PRINT_LANGUAGE = "11077";
            public const string PRINT_PREVIEW = "4989";
            public const string CLINICIAN_REPORT = "9568";
            public const string PATIENT_REPORT = "9569";            
            public const string SETTINGS = "9095";
            public const string BOTH = "9354";
            public const string PRINT_SECTION = "11078";
            public const string FOR_CLINICIANS = "11067";
            public const string FOR_PATIENTS = "11068";
            public const string GENERATING_REPORT = "11079";
            public const string REPORT_SUCCESSFULLY_GENERATED = "11080";
            public const string GENERATING_CLINICIAN_AND_PATIENT_REPORTS = "11082";
            public const string GENERATING_CLINICIAN_REPORT = "11083";
            public const string GENERATING_PATIENT_REPORT = "11084";
            public const string SAVE_DIALOG_TITLE = "11085";
            public const string GENERATING_REPORT_WAIT = "11081";
            public const string CLOSE_BUTTON = "8888";
            public const string PRINT_BUTTON = "3013";
        }
    }
}
