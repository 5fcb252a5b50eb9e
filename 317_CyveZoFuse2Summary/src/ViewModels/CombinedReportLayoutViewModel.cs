/*
 * Backs the combined report layout screen by splitting the section view models that the summary
 * report service holds under the "Layout_Sections" key into a clinician list and a patient list.
 * It tracks whether each list is non-empty and publishes an event whenever either flag flips.
 * Removals, drops, unselect-all, previews and restore-to-default become dialog calls and
 * aggregator events for other components to act on. Incoming refresh and settings events rebuild
 * the lists or recompute whether defaults can be restored. Initialize must run for those events to
 * arrive, InitializeAsync loads the lists, and Dispose unsubscribes and disposes every section
 * view model.
 */
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Linq;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Commands;
using System;
using System.Collections.Specialized;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using System.Collections.Generic;
using CyveZo.Fuse3.Automation.Fitting;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class CombinedReportLayoutViewModel : BaseViewModel
{
    /// <summary>
    /// Service key for the single combined layout. Every service query in this class uses it, while
    /// the two keys below are only exposed through properties.
    /// </summary>
    private const string LAYOUT_SECTIONS = "Layout_Sections";
    private const string PATIENT_SELECTION_SECTIONS = "Patient_Selection_Sections";
    private const string CLINICIAN_SELECTION_SECTIONS = "Clinician_Selection_Sections";
    private readonly ISummaryReportService _SummaryReportService;
    private readonly IEventAggregator _EventAggregator;
    private readonly IPreferenceService _PreferenceService;
    /// <summary>
    /// Cached separately and ORed into CanRestoreDefaults. The print flag is refreshed on load and
    /// on settings events; the layout flag on load, refresh and unselect-all.
    /// </summary>
    private bool _IsPrintSettingsChanged;
    private bool _IsLayoutChanged;
    private ObservableCollection<ReportSectionViewModel> _ClinicianSectionCollection;
    private bool _HasClinicianSections;
    private bool _HasPatientSections;
    private ObservableCollection<ReportSectionViewModel> _PatientSectionCollection;
    private bool _CanReorderSections;
    private bool _CanRestoreDefaults;
    private ReportSectionViewModel _SelectedSection;
    /// <summary>
    /// Assigned by the view after a drag; its setter publishes the move.
    /// </summary>
    private ReportSectionViewModel _DroppedSection;
    /// <summary>
    /// Kept because the refresh subscription is a lambda, which cannot be removed by delegate
    /// reference the way OnReportSettingsChanged is.
    /// </summary>
    private SubscriptionToken _RefreshSubscriptionToken;

    #region Constructor

    public CombinedReportLayoutViewModel(IStringServiceManager stringService,
                                         ICyveZoDialogService cyvezoDialogService,
                                         IEventAggregator eventAggregator,
                                         ISummaryReportService summaryReportService,
                                         IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService)
    {
        _SummaryReportService = summaryReportService;
        _EventAggregator = eventAggregator;
        _PreferenceService = preferenceService;

        // ObservesProperty re-raises CanExecuteChanged whenever CanRestoreDefaults changes. The
        // async void lambda lets the Task-returning method run as a fire-and-forget command.
        RestoreToDefaultCommand = new AnalyticsDelegateCommand(async void () => await RestoreToDefaultCommandExecute(), SummaryAutomationIds.RestoreToDefaultAction).ObservesProperty(() => CanRestoreDefaults);
        UnselectAllCommand = new AnalyticsDelegateCommand<object>(UnselectAllCommandExecute, SummaryAutomationIds.UnselectAllAction);

        PreviewSectionCommand = new AnalyticsDelegateCommand<ReportSectionViewModel>(async void (x) => await PreviewSectionCommandExecute(x), SummaryAutomationIds.PreviewSectionAction);

        CheckedCommand = new AnalyticsDelegateCommand<ReportSectionViewModel>(CheckedCommandExecute, SummaryAutomationIds.CheckedAction);
    }


    /// <summary>
    /// Writes the backing field directly rather than going through SelectedSection. Removal
    /// therefore runs even when the same section is passed twice, and no PropertyChanged is raised
    /// for SelectedSection.
    /// </summary>
    private void CheckedCommandExecute(ReportSectionViewModel viewModel)
    {
        _SelectedSection = viewModel;
        RemoveSelectedSection();
    }


    #endregion

    #region Public Properties

    public ObservableCollection<ReportSectionViewModel> ClinicianSectionCollection
    {
        get => _ClinicianSectionCollection;
        set
        {
            // The flag is recomputed only when a new collection instance is assigned. In-place
            // adds and removes do not update it, so RemoveSelectedSection and
            // UnselectAllCommandExecute set it themselves.
            if (SetProperty(ref _ClinicianSectionCollection, value))
            {
                SetHasClinicianSections();
            }
        }
    }

    public bool HasClinicianSections
    {
        get => _HasClinicianSections;
        set
        {
            // SetProperty returns false for an equal value, so listeners get one event per
            // true/false transition rather than one per assignment.
            if (SetProperty(ref _HasClinicianSections, value))
            {
                _EventAggregator?.GetEvent<CombinedReportHasClinicianSectionsEvent>()
                                 .Publish(new CombinedReportHasClinicianSectionsEventData(value));
            }
        }
    }

    public bool HasPatientSections
    {
        get => _HasPatientSections;
        set
        {
            if (SetProperty(ref _HasPatientSections, value))
            {
                _EventAggregator?.GetEvent<CombinedReportHasPatientSectionsEvent>()
                                 .Publish(new CombinedReportHasPatientSectionsEventData(value));
            }
        }
    }

    public void SetHasClinicianSections()
    {
        HasClinicianSections = _ClinicianSectionCollection != null && _ClinicianSectionCollection.Count > 0;
    }

    public void SetHasPatientSections()
    {
        HasPatientSections = _PatientSectionCollection != null && _PatientSectionCollection.Count > 0;
    }

    public ObservableCollection<ReportSectionViewModel> PatientSectionCollection
    {
        get => _PatientSectionCollection;
        set
        {
            if (SetProperty(ref _PatientSectionCollection, value))
            {
                SetHasPatientSections();
            }
        }
    }

    public bool CanReorderSections
    {
        get => _CanReorderSections;
        set => SetProperty(ref _CanReorderSections, value);
    }

    public bool CanRestoreDefaults
    {
        get => _CanRestoreDefaults;
        set => SetProperty(ref _CanRestoreDefaults, value);
    }

    public ReportSectionViewModel SelectedSection
    {
        get => _SelectedSection;
        set
        {
            // Selecting a section removes it from its list, so binding to this property acts as a
            // remove request.
            if (SetProperty(ref _SelectedSection, value))
            {
                RemoveSelectedSection();
            }
        }
    }

    public ReportSectionViewModel DroppedSection
    {
        get => _DroppedSection;
        set
        {
            // Dropping the same instance twice in a row publishes only once, because the second
            // assignment is not a change.
            if (SetProperty(ref _DroppedSection, value))
            {
                NotifySectionsMoved();
            }
        }
    }

    public string ClinicianSectionLayoutName => CLINICIAN_SELECTION_SECTIONS;

    public string PatientSectionLayoutName => PATIENT_SELECTION_SECTIONS;

    public AnalyticsDelegateCommand RestoreToDefaultCommand { get; private set; }
    public AnalyticsDelegateCommand<object> UnselectAllCommand { get; private set; }
    public AnalyticsDelegateCommand<ReportSectionViewModel> PreviewSectionCommand { get; private set; }
    public AnalyticsDelegateCommand<ReportSectionViewModel> CheckedCommand { get; private set; }

    #endregion

    #region Private Methods

    private async Task RestoreToDefaultCommandExecute()
    {
        // Titles and messages come from GetString using ids registered by AddStrings in
        // Initialize.
        var parameters = new DialogParameters
        {
            { "Title", GetString(RunTimeStringIDs.RESTORE_TO_DEFAULT) },
            {"MessageViewParameter", GetString(RunTimeStringIDs.RESTORE_TO_DEFAULT_LAYOUT) }
        };

        // With no dialog service, a completed None result is used. Only an OK result restores
        // anything.
        var result = await (CyveZoDialogService?.ShowDialogAsync("RestoreToDefaultsConfirmationView", parameters, true) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
            
        if (result.Result == ButtonResult.OK)
        {
            RestoreToDefaultSections();
        }
    }

    private async Task PreviewSectionCommandExecute(ReportSectionViewModel model)
    {
        if (CyveZoDialogService == null || model == null)
        {
            return;
        }

        // For EarToEar, the passed model is swapped for the instance with the same id in the
        // service's layout list.
        if (model.SectionID == CombinedReportSectionId.EarToEar)
        {
            model = _SummaryReportService.GetReportSection(LAYOUT_SECTIONS).FirstOrDefault(rs => rs.SectionID == model.SectionID);
        }

        // Programs re-initializes the whole clinician list before previewing, and ProgramGuide the
        // patient list.
        if (model.SectionID == CombinedReportSectionId.Programs)
        {
            await _SummaryReportService.InitializeReportSectionsAsync(ClinicianSectionCollection);
        }

        if (model.SectionID == CombinedReportSectionId.ProgramGuide)
        {
            await _SummaryReportService.InitializeReportSectionsAsync(PatientSectionCollection);
        }

        var parameters = new DialogParameters
        {
            { "Title", model.IsSectionEditable ? GetString(RunTimeStringIDs.EDIT) : GetString(RunTimeStringIDs.PREVIEW) },
            { "DialogContext", model }
        };

        // Published before the dialog opens, so listeners see the section before the preview is
        // shown.
        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Publish(new CombinedReportSectionEventData(CombinedReportActionType.PreviewSection, model));

        var result = await (CyveZoDialogService?.ShowDialogAsync("CombinedReportSectionPreview", parameters, true) ??
                            Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

        // Only a None result publishes the save event with a false flag; any other result
        // publishes nothing here.
        if (result.Result == ButtonResult.None)
        {
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Publish(new CombinedReportSaveEventData(model.SectionID, false));
        }
    }

    private void RestoreToDefaultSections()
    {
        // Restores only what differs from the defaults: print settings if they changed, the layout
        // if it changed. The section lists are not rebuilt here, and CanRestoreDefaults is cleared
        // without re-querying the service.
        if (_IsPrintSettingsChanged)
        {
            _SummaryReportService.RestorePrintSettings();
        }

        if (_IsLayoutChanged)
        {
            _SummaryReportService?.RestoreDefaultSection(null);
        }

        CanRestoreDefaults = false;
    }

    private void UnselectAllCommandExecute(object parameter)
    {
        // The parameter must be a boxed SectionType. Null throws NullReferenceException on
        // unboxing, and any other type throws InvalidCastException.
        var sectionType = (SectionType)parameter;

        if (_EventAggregator != null)
        {
            _EventAggregator.GetEvent<CombinedReportNavigationEvent>()?.Publish(new CombinedReportNavigationEventData(sectionType));
            _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Publish(new CombinedReportSectionEventData(CombinedReportActionType.UnselectAll, sectionType));
        }

        // Any value other than Clinician, including Both, clears only the patient list.
        if (sectionType == SectionType.Clinician)
        {
            // Clear raises a Reset rather than a Remove, so Report_CollectionChanged does not
            // dispose the cleared sections. The flag is set directly because the collection
            // instance is unchanged.
            ClinicianSectionCollection.Clear();
            HasClinicianSections = false;
        }
        else
        {
            PatientSectionCollection.Clear();
            HasPatientSections = false;
        }

        // If the service is null, null == false evaluates to false, so the layout counts as
        // unchanged. Example: layout changed and print settings unchanged gives true || false,
        // which enables restore.
        _IsLayoutChanged = _SummaryReportService?.IsLayoutSameAsDefault(LAYOUT_SECTIONS) == false;
        CanRestoreDefaults = _IsLayoutChanged || _IsPrintSettingsChanged;
    }

    public override void Initialize()
    {
        // The guard makes Initialize idempotent, so events are never subscribed twice.
        if (!IsInitialized)
        {
            base.Initialize();

            AddStrings(typeof(RunTimeStringIDs));

            SubscribeToEvents();

            IsInitialized = true;
        }
    }

    public override async Task InitializeAsync()
    {
        if (!IsInitializedAsync)
        {
            await base.InitializeAsync();

            // Guarded separately from Initialize, so the lists load once regardless of which
            // initializer ran first.
            await InitializeLayoutSections();

            IsInitializedAsync = true;
        }
    }

    public override void Dispose()
    {
        UnsubscribeFromEvents();

        // Each section is disposed before Clear, since the Reset from Clear disposes nothing.
        // Assigning null through the property drops the Has flag to false and publishes its event
        // if it was true.
        if (PatientSectionCollection != null)
        {
            foreach (var patientSection in PatientSectionCollection)
            {
                patientSection.Dispose();
            }
            PatientSectionCollection.Clear();
            PatientSectionCollection = null;
        }

        if (ClinicianSectionCollection != null)
        {
            foreach (var clinicianSection in ClinicianSectionCollection)
            {
                clinicianSection.Dispose();
            }
            ClinicianSectionCollection?.Clear();
            ClinicianSectionCollection = null;
        }

        base.Dispose();
    }

    private async Task InitializeLayoutSections()
    {
        // The service must set up the combined report before the reorder flag and the section list
        // are read from it.
        _SummaryReportService.InitializeCombinedReport(LAYOUT_SECTIONS);
        CanReorderSections = _SummaryReportService.CanReorderSection(LAYOUT_SECTIONS);
        var sectionViewModels = _SummaryReportService.GetReportSection(LAYOUT_SECTIONS);

        // Sections whose type is neither Clinician nor Patient land in neither list. Assigning
        // through the properties also recomputes both Has flags.
        ClinicianSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Clinician));
        PatientSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Patient));

        // Handlers are attached before initialization, so any later single-item removal disposes
        // the removed section.
        ClinicianSectionCollection.CollectionChanged += Report_CollectionChanged;
        PatientSectionCollection.CollectionChanged += Report_CollectionChanged;

        await _SummaryReportService.InitializeReportSectionsAsync(ClinicianSectionCollection);
        await _SummaryReportService.InitializeReportSectionsAsync(PatientSectionCollection);

        // Print-settings state is read once here and afterwards only on settings events.
        _IsPrintSettingsChanged = _SummaryReportService.IsPrintSettingsChanged();

        _IsLayoutChanged = _SummaryReportService?.IsLayoutSameAsDefault(LAYOUT_SECTIONS) == false;
        CanRestoreDefaults = _IsLayoutChanged || _IsPrintSettingsChanged;
    }

    private void Report_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only Remove actions dispose. Reset from Clear, Replace and Move leave items alive, so
        // callers that clear must dispose items themselves, as ClearSectionData does.
        if (e.Action == NotifyCollectionChangedAction.Remove)
        {
            foreach (var item in e.OldItems)
            {
                if (item is ReportSectionViewModel viewModel)
                {
                    viewModel.Dispose();
                }
            }
        }
    }

    private void RemoveSelectedSection()
    {
        // Copies the field so a reentrant change of _SelectedSection during the event calls below
        // cannot switch which section is handled.
        var section = _SelectedSection;

        // Without an aggregator nothing is removed at all.
        if (_EventAggregator != null && section != null)
        {
            _EventAggregator.GetEvent<CombinedReportNavigationEvent>()?.Publish(new CombinedReportNavigationEventData(section.SectionType));

            var sections = section.SectionType == SectionType.Clinician ? _ClinicianSectionCollection : _PatientSectionCollection;
            // Remove triggers Report_CollectionChanged, which disposes the section before the
            // RemoveLayoutSection event below carries it.
            sections.Remove(section);

            // A removal can only change the flag from true to false, so it is recomputed only when
            // the list becomes empty.
            if (sections.Count == 0)
            {
                if (section.SectionType == SectionType.Clinician)
                {
                    SetHasClinicianSections();
                }
                else
                {
                    SetHasPatientSections();
                }
            }

            _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Publish(new CombinedReportSectionEventData(CombinedReportActionType.RemoveLayoutSection, section));
        }
    }

    private async Task OnRefreshSectionData(CombinedReportRefreshEventData data)
    {
        // Fetched once and filtered per side below. A type value other than Clinician, Patient or
        // Both rebuilds nothing, but both lists are still re-initialized.
        var sectionViewModels = _SummaryReportService.GetReportSection(LAYOUT_SECTIONS);

        if (data.SectionType == SectionType.Clinician)
        {
            // Disposes the old sections and detaches the handler before the property swap. The new
            // collection then needs its own handler attached.
            ClearSectionData(ClinicianSectionCollection);
            ClinicianSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Clinician));
            ClinicianSectionCollection.CollectionChanged += Report_CollectionChanged;
        }
        else if (data.SectionType == SectionType.Patient)
        {
            ClearSectionData(PatientSectionCollection);
            PatientSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Patient));
            PatientSectionCollection.CollectionChanged += Report_CollectionChanged;
        }
        else if (data.SectionType == SectionType.Both)
        {
            ClearSectionData(ClinicianSectionCollection);
            ClearSectionData(PatientSectionCollection);
            ClinicianSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Clinician));
            PatientSectionCollection = new ObservableCollection<ReportSectionViewModel>(sectionViewModels.Where(x => x.SectionType == SectionType.Patient));

            ClinicianSectionCollection.CollectionChanged += Report_CollectionChanged;
            PatientSectionCollection.CollectionChanged += Report_CollectionChanged;
        }

        // Both lists are re-initialized even when only one side was rebuilt.
        await _SummaryReportService.InitializeReportSectionsAsync(ClinicianSectionCollection);
        await _SummaryReportService.InitializeReportSectionsAsync(PatientSectionCollection);

        _IsLayoutChanged = _SummaryReportService?.IsLayoutSameAsDefault(LAYOUT_SECTIONS) == false;
        CanRestoreDefaults = _IsLayoutChanged || _IsPrintSettingsChanged;
    }

    private void OnReportSettingsChanged(ReportPrintSettings printSettings)
    {
        // Only the print flag is re-queried; the cached layout flag is reused.
        _IsPrintSettingsChanged = _SummaryReportService.IsPrintSettingsChanged();
        CanRestoreDefaults = _IsLayoutChanged || _IsPrintSettingsChanged;
    }

    private void ClearSectionData(ObservableCollection<ReportSectionViewModel> sectionCollection)
    {
        if (sectionCollection != null)
        {
            // Detaching first leaves the discarded collection holding no reference back to this
            // view model.
            sectionCollection.CollectionChanged -= Report_CollectionChanged;

            foreach (var sectionViewModel in sectionCollection)
            {
                sectionViewModel.Dispose();
            }

            sectionCollection.Clear();
        }
    }

    private void NotifySectionsMoved()
    {
        // Assumes a non-null dropped section; its type picks which list is snapshotted.
        var sectionType = _DroppedSection.SectionType;

        // ToList snapshots the order after the drop, so the event's list is not affected by later
        // changes to the observable collection.
        List<ReportSectionViewModel> sectionList = sectionType == SectionType.Clinician ? ClinicianSectionCollection.ToList() : PatientSectionCollection.ToList();

        var data = new CombinedReportSectionEventData(CombinedReportActionType.MoveLayoutSection, sectionType)
        {
            Section = _DroppedSection,
            NewSectionList = sectionList
        };

        _EventAggregator?.GetEvent<CombinedReportSectionEvent>()?.Publish(data);
    }

    private void SubscribeToEvents()
    {
        if (_EventAggregator != null)
        {
            // The filter lets only RefreshLayout actions through. The handler's Task is handed to
            // the Await extension rather than being returned to Prism.
            _RefreshSubscriptionToken = _EventAggregator.GetEvent<CombinedReportRefreshEvent>().Subscribe((data) => OnRefreshSectionData(data).Await(), x => x.ActionType == CombinedReportActionType.RefreshLayout);
            _EventAggregator.GetEvent<CombinedReportSettingsEvent>().Subscribe(OnReportSettingsChanged);
        }
    }

    private void UnsubscribeFromEvents()
    {
        if (ClinicianSectionCollection != null)
        {
            ClinicianSectionCollection.CollectionChanged -= Report_CollectionChanged;
        }

        if (PatientSectionCollection != null)
        {
            PatientSectionCollection.CollectionChanged -= Report_CollectionChanged;
        }

        if (_EventAggregator != null)
        {
            if (_RefreshSubscriptionToken != null)
            {
                _EventAggregator.GetEvent<CombinedReportRefreshEvent>().Unsubscribe(_RefreshSubscriptionToken);
                _RefreshSubscriptionToken = null;
            }
            // Removed by method delegate, which matches the method-group subscription above.
            _EventAggregator.GetEvent<CombinedReportSettingsEvent>().Unsubscribe(OnReportSettingsChanged);
        }
    }

    #endregion

    /// <summary>
    /// Keys for GetString lookups; AddStrings registers this class's constants in Initialize.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string AUDIOGRAM = "2148";
        public const string CHECKLIST = "9061";
        public const string FOR_CLINICIANS = "11067";
        public const string FOR_PATIENTS = "11068";
        public const string HEARING_INSTRUMENT_CARE = "9060";
        public const string INSTRUMENTS = "3628";
        public const string PATIENT_INFORMATION = "3038";
        public const string PROGRAM_GUIDE = "9043";
        public const string REPORTS_LAYOUT = "11069";
        public const string RESTORE_DEFAULTS = "11070";
        public const string RESTORE_TO_DEFAULT = "9019";
        public const string RESTORE_TO_DEFAULT_LAYOUT = "11071";
        public const string UNSELECT_ALL = "11072";

        public const string PREVIEW = "9099";
        public const string EDIT = "5829";
    }
}
