/*
 * Builds and edits the summary report shown on screen and produced for print or PDF, and keeps the
 * arrangement of report sections in an XML document. The XML is loaded from a per-user file, a
 * shared application data file or an embedded resource. It is then narrowed to the element for the
 * current SummaryReportType, whose arrangement names, selected arrangement and Visible and Hidden
 * section lists fill ViewedReportSections and RemovedReportSections; each item gets a content view
 * model chosen by its section string ID. Edits made through commands or CombinedReportSectionEvent
 * messages rewrite the XML and save it to the per-user path, and combined-report edits publish
 * CombinedReportRefreshEvent so listeners reload. Connection, product and firmware events rerun
 * the whole load. Combined reports are produced by showing a dialog view and waiting for its
 * result, which becomes a FixedDocument or a PDF, while the print command renders on-screen
 * sections into bitmap pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml.Linq;
using System.Xml.XPath;
using DRANOZA.Fitting.Preferences;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Controls.Extended.WPF;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.Summary.ViewModels.SectionViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Unity;
using ArgumentException = System.ArgumentException;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using DependencyObject = System.Windows.DependencyObject;
using DialogExtensions = CyveZo.Fuse3.Dialogs.Interfaces.DialogExtensions;
using IAddChild = System.Windows.Markup.IAddChild;
using Image = System.Windows.Controls.Image;
using PrintDialog = System.Windows.Controls.PrintDialog;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using Stretch = System.Windows.Media.Stretch;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Windows.Input;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class SummaryReportViewModel : BaseViewModel, INavigationAware, ISummaryReportService
    {        
        #region Class Fields

        /// <summary>
        /// String IDs used both as the text of Section elements in the XML and as keys for the
        /// string service. GetViewModelFromStringID switches on them to choose section content, and
        /// the environmental optimizer gain pair is swapped when sections are read and written.
        /// </summary>
        public const string CLINIC_INFORMATION = "3043";
        public const string FITTER_INFORMATION = "3034";
        public const string PATIENT_INFORMATION  = "3038";
        public const string INSTRUMENTS = "3757";
        public const string AUDIOGRAMS = "2925";
        public const string ACCEPTANCE_MANAGER = "2967";
        public const string DEVICE_CONTROLS = "9260";
        public const string EAR_TO_EAR = "9016";
        public const string ENVIRONMENTAL_OPTIMIZER_GAIN = "3734";
        public const string NOISE_TRACKER_II = "5042";
        public const string PROGRAMS = "914";
        public const string PROGRAMS_USAGE = "1874";
        public const string NOTES = "3273";
        public const string PATIENT_NOTES = "3236";
        public const string PROGRAM_GUIDE = "9043";
        public const string TRIAL_PERIOD = "9048";
        public const string HEARING_INSTRUMENT_CARE_AND_CLEANING = "9060";
        public const string CHECKLIST = "9061";
        public const string WIRELESS_ACCESSORIES = "3758";
        public const string ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY = "3062";
        public const string WIRELESS_ACCESSORIES_FEATURES = "6634";
        public const string NEXT_APPOINTMENT = "11090";

        /// <summary>
        /// Element and attribute names of the report info XML, plus the file name used under both
        /// application data folders. DEFAULT_SECTIONS names the arrangement that serves as the
        /// restore source and is removed from the list of arrangements the user can pick.
        /// </summary>
        private const String DEFAULT_SECTIONS = "Default";
        private const String SECTION_STRING = "Section";
        private const String SECTION_ID_ATTRIBUTE = "SectionId";
        private const String REPORT_ARRANGEMENT_STRING = "ReportArrangement";
        private const String ARRANGEMENT_NAME_STRING = "ArrangementName";
        private const String IS_SELECTED_STRING = "IsSelected";
        private const String IS_DEFAULT_ATTRIBUTE = "IsDefault";
        private const String VISIBLE_STRING = "Visible";
        private const String HIDDEN_STRING = "Hidden";
        private const String SUMMARY_ARRANGEMENTS_FILE_NAME = "SummaryReportInfo.xml";
        private const String IS_DISPLAY_ONLY_STRING = "IsDisplayOnly";
        private const String CAN_REORDER_SECTIONS_STRING = "CanReorderSections";
        private const String IS_EDITABLE_STRING = "IsEditable";
        private const String EAR_SIDE_STRING = "EarSide";
        private const String SECTION_TYPE_ATTRIBUTE = "SectionType";
        private const string SUMMARY_REPORT = "SummaryReport";
        private const string VERSION_ATTRIBUTE = "Version";
        private const string PRINT_SECTION_ATTRIBUTE = "PrintSection";

        /// <summary>
        /// Names of the per-report-type children of the XML root; the SummaryReportType setter
        /// copies one of the first four into _ReportType. The selection, layout and print settings
        /// names are children inside the combined report element and are joined into XPath queries
        /// throughout the class.
        /// </summary>
        private const String FITTING_REPORT = "FittingReportSections";
        private const String CLINICIAN_REPORT = "ClinicianReportSections";
        private const String PATIENT_REPORT = "PatientReportSections";
        private const String COMBINED_REPORT = "CombinedReportSections";
        private const String CLINICIAN_SELECTION_SECTIONS = "Clinician_Selection_Sections";
        private const String PATIENT_SELECTION_SECTIONS = "Patient_Selection_Sections";
        private const String LAYOUT_SECTIONS = "Layout_Sections";
        private const String PRINT_SETTINGS_SECTION = "PrintSettings";
        private const String SETTINGS = "Settings";
        /// <summary>
        /// Page margins and date panel width in WPF device-independent units, used when laying
        /// sections onto print pages and when pushing the date panel toward the right edge.
        /// </summary>
        private const double VERTICAL_PRINT_MARGIN = 30;
        private const double HORIZONTAL_PRINT_MARGIN = 30;
        private const double DATETIME_PANEL_WIDTH = 150;
        /// <summary>
        /// String IDs registered through base.AddStrings during Initialize and looked up for dialog
        /// titles, ear headers and the printed session and print dates.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string LEFT_EAR = "2914";
            public const string RIGHT_EAR = "7569";
            public const string PRINT = "3013";
            public const string PRINT_PREVIEW = "4989";
            public const string SELECT_ITEMS_TO_ADD = "9012";
            public const string RESTORE_SECTIONS_TO_DEFAULT = "9019";
            public const string CLINICIAN_REPORT = "9568";
            public const string PATIENT_REPORT = "9569";
            public const string SESSION_DATE = "11126";
            public const string PRINT_DATE = "11127";
        }

        private readonly IComponentFactory _ComponentFactory;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IStringServiceManager _StringService;
        private readonly IPreferenceService _PreferenceService;
        private readonly IConfigMan _ConfigMan;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingFrameWorkAPI _FittingFrameWorkAPI;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly XpsToPdfRunner _XpsToPdfRunner;
        /// <summary>
        /// Root of the whole report info document. Every save writes this root, so edits made
        /// through any child element reference held by this class are persisted with it.
        /// </summary>
        private XElement _ReportInfoRootXElement;
        /// <summary>
        /// Child of the root named by _ReportType, reselected by LoadReportInfoForReportType; most
        /// XPath queries in this class start from here.
        /// </summary>
        private XElement _ReportTypeXElement;
        /// <summary>
        /// Child of _ReportTypeXElement picked by InitializeCombinedReport(sectionName). Once it is
        /// non-null, it takes precedence over _ReportTypeXElement in LoadReportArrangementXElement.
        /// </summary>
        private XElement _CombinedReportSectionTypeXElement;
        /// <summary>
        /// ReportArrangement element matching SelectedReportArrangement;
        /// SaveSelectedReportArrangementToPath rewrites its Visible and Hidden children in place
        /// before saving the root.
        /// </summary>
        private XElement _SelectedReportArrangementXElement;
        /// <summary>
        /// Arrangement named Default, loaded after the selection; RestoreSectionsToDefaultCmdEx
        /// rebuilds both section lists from it.
        /// </summary>
        private XElement _DefaultReportArrangementXElement;
        private string _ReportType;
        /// <summary>
        /// Per-user file path, set by SelectReportInfoFilePath on each load. All saves go here,
        /// even when the document was read from the shared folder or the embedded resource.
        /// </summary>
        private string _SummaryArrangementsPathAndNameUser;
        /// <summary>
        /// SectionType last parsed in CreateReportSectionViewModelFromXElement.
        /// GetViewModelFromStringID passes it to AcceptanceManagerViewModel, so it has to be set
        /// before content is generated for that section.
        /// </summary>
        private SectionType _SectionType;
        private SummaryReportType _SummaryReportType;
        private SummaryReportSubType _ReportSubType;
        private ReportGenerationType _ReportGenerationType;
        private bool _IsDisplayOnly;
        private bool _CanReorderSections;
        /// <summary>
        /// Sections shown in the report; any change to this collection saves both lists through
        /// ReportSections_CollectionChanged.
        /// </summary>
        private ObservableCollection<ReportSectionViewModel> _ViewedReportSections;
        /// <summary>
        /// Sections hidden from the report; its change handler only mirrors Count into
        /// RemovedReportSectionsCount and does not save.
        /// </summary>
        private ObservableCollection<ReportSectionViewModel> _RemovedReportSections;
        private string _SelectedReportArrangement;
        private bool _IsPrinting;
        private int _RemovedReportSectionsCount;

        #endregion Class Fields        

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the SummaryReportViewModel class. 
        /// </summary>
        public SummaryReportViewModel(IUnityContainer container, IStringServiceManager stringService, IPreferenceService preferenceService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger, IFittingFrameWorkAPI fittingFrameWorkAPI, IConfigMan configMan, IEventAggregator eventAggregator, IFittingAPICrosBiCrosHandler crosBiCrosHandler, IComponentFactory componentFactory, IStatemachinePresentationFactory presentationFactory, IBindableFactory bindableFactory, XpsToPdfRunner xpsToPdfRunner, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIConnectionHandler connectionHandler) 
            : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _StringService = stringService;
            _PreferenceService = preferenceService;
            _FittingFrameWorkAPI = fittingFrameWorkAPI; 
            _ConfigMan = configMan;
            _EventAggregator = eventAggregator;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _XpsToPdfRunner = xpsToPdfRunner;
            _SessionProperties = sessionPropertiesHandler;
            _ConnectionHandler = connectionHandler;

            this.InitializeCommands();
            // The string service's current language is cached in SummaryModule at construction and
            // refreshed later by OnAfterLanguageChange.
            SummaryModule.CachedReportLanguageId = _StringService.Language;
            this.SubscribeToDomainEvents();
        }

        /// <summary>
        /// Gets or sets Print command
        /// </summary>
        public ICommand PrintCmd { get; private set; }

        /// <summary>
        /// Gets or sets RemoveSection Command 
        /// </summary>
        public ICommand RemoveSectionCmd { get; private set; }
        /// <summary>
        /// Gets or sets AddSelectedSections Command 
        /// </summary>
        public ICommand SelectSectionsToAddCmd { get; private set; }
        /// <summary>
        /// Gets or sets RestoreSectionsToDefault Command 
        /// </summary>
        public ICommand RestoreSectionsToDefaultCmd { get; private set; }

        /// <summary>
        /// SummaryReportType determines whether the view is for a fitting report, patient report, or clinician report.
        /// </summary>
        public SummaryReportType SummaryReportType
        {
            get
            {
                return this._SummaryReportType;
            }

            set
            {
                // _ReportType is set before the property notification is raised. An enum value
                // outside the four cases keeps the previous element name, which
                // LoadReportInfoForReportType then uses.
                switch (value)
                {
                    case SummaryReportType.FittingSummary:
                        this._ReportType = FITTING_REPORT;
                        break;
                    case SummaryReportType.Patient:
                        this._ReportType = PATIENT_REPORT;
                        break;
                    case SummaryReportType.Clinician:
                        this._ReportType = CLINICIAN_REPORT;
                        break;
                    case SummaryReportType.CombinedReport:
                        this._ReportType = COMBINED_REPORT;
                        break;
                }
                this.SetProperty(ref this._SummaryReportType, value);
            }
        }

        public SummaryReportSubType ReportSubType
        {
            get { return this._ReportSubType; }
            set { this.SetProperty(ref this._ReportSubType, value); }
        }

        public ReportGenerationType ReportGenerationType
        {
            get { return this._ReportGenerationType; }
            set { this.SetProperty(ref this._ReportGenerationType, value); }
        }

        /// <summary>
        /// IsDisplayOnly is true if the report is for display only, false if it can be manipulated.
        /// </summary>
        public bool IsDisplayOnly
        {
            get
            {
                return this._IsDisplayOnly;
            }

            set
            {
                this.SetProperty(ref this._IsDisplayOnly, value, IS_DISPLAY_ONLY_STRING);
            }
        }

        /// <summary>
        /// Gets or sets the CanReorderSections property
        /// </summary>
        public bool CanReorderSections
        {
            get
            {
                return this._CanReorderSections;
            }

            set
            {
                this.SetProperty(ref this._CanReorderSections, value, CAN_REORDER_SECTIONS_STRING);
            }
        }


        /// <summary>
        /// Gets or sets the Vieweported Sections property
        /// </summary>
        public ObservableCollection<ReportSectionViewModel> ViewedReportSections
        {
            get
            {
                return this._ViewedReportSections;
            }

            set
            {
                this.SetProperty(ref this._ViewedReportSections, value);
            }
        }

        /// <summary>
        /// Gets or sets the Removed Sections property
        /// </summary>
        public ObservableCollection<ReportSectionViewModel> RemovedReportSections
        {
            get
            {
                return this._RemovedReportSections;
            }
            set
            {
                this.SetProperty(ref this._RemovedReportSections, value);
            }
        }

        /// <summary>
        /// Gets or sets the AvailableReportArrangements. Occurs when the user changes the selection on screen.
        /// </summary>
        public ObservableCollection<String> AvailableReportArrangements { get; set; }

        /// <summary>
        /// Gets the SelectedReportArrangement property
        /// </summary>
        public String SelectedReportArrangement
        {
            get
            {
                return this._SelectedReportArrangement;
            }

            set
            {
                this.SetProperty(ref this._SelectedReportArrangement, value);

                // Setting the name loads the matching ReportArrangement element and, except for
                // combined reports, refills both section collections from it. Combined reports
                // keep their sections in the XML and read them through GetReportSection.
                bool success = this.LoadReportArrangementXElement(this._SelectedReportArrangement, out this._SelectedReportArrangementXElement);

                if (success && this.SummaryReportType != SummaryReportType.CombinedReport)
                {
                    this.LoadReportSectionsFromXElement(this._SelectedReportArrangementXElement);
                }
                // The IsSelected flags are rewritten and the whole document is saved to the
                // per-user path whether or not the arrangement load succeeded.
                this.SaveWhichReportArrangementIsSelected(this._SummaryArrangementsPathAndNameUser);
            }
        }

        /// <summary>
        /// Position in ViewedReportSections recorded by SelectSectionsToAddCmdEx;
        /// AddSelectedSectionsToReport inserts the chosen sections just below it.
        /// </summary>
        public int IndexToAddReportSectionUnder { get; set; }

        public bool IsPrinting
        {
            get { return _IsPrinting; }
            set { SetProperty(ref _IsPrinting, value); }
        }
        /// <summary>
        /// Mirror of RemovedReportSections.Count kept by RemovedReportSections_CollectionChanged;
        /// SelectSectionsToAddCmd observes it to re-query CanExecute.
        /// </summary>
        public int RemovedReportSectionsCount
        {
            get { return _RemovedReportSectionsCount; }
            set { this.SetProperty(ref _RemovedReportSectionsCount, value); }
        }

        /// <summary>
        /// Attaches handlers that reload the arrangement on connection, instrument read,
        /// activation, host load, initial fit, product clear, firmware and dome changes, plus the
        /// combined report editing event. UnsubscribeDomainEvents detaches the same handlers in
        /// Dispose. The language handler is attached even when no event aggregator was supplied.
        /// </summary>
        private void SubscribeToDomainEvents()
        {
            if (this._EventAggregator != null)
            {
                this._EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(this.OnConnectionEstablishedAsync);

                this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(this.OnInstrumentReadCompletedAsync);

                this._EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(this.OnProductActivated);

                this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(this.OnHostLoadCompletedAsync);

                this._EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(this.OnInitialFitCompletedAsync);

                this._EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(this.OnProductCleared);

                this._EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(
                    OnMajorFirmwareVersionChanged);

                this._EventAggregator.GetEvent<CombinedReportSectionEvent>().Subscribe(OnSummaryReportSectionEvent);

                this._EventAggregator.GetEvent<DomeUpdatedEvent>().Subscribe(OnDomeUpdatedEvent);
            }

            this.StringService.AfterLanguageChange += this.OnAfterLanguageChange;
        }

        /// <summary>
        /// Creates fresh collections and attaches their change handlers. This has to run before
        /// LoadReportSectionsFromXElement, which clears and fills both collections.
        /// </summary>
        private void InstantiateReportSections()
        {
            this.AvailableReportArrangements = new ObservableCollection<String>();
            this.ViewedReportSections = new ObservableCollection<ReportSectionViewModel>();
            this.ViewedReportSections.CollectionChanged += this.ReportSections_CollectionChanged;
            this.RemovedReportSections = new ObservableCollection<ReportSectionViewModel>();
            this.RemovedReportSections.CollectionChanged += this.RemovedReportSections_CollectionChanged;
        }

        private void InitializeCommands()
        {
            // Print, remove and restore are wrapped in AnalyticsDelegateCommand with an automation
            // ID. The add command is a plain Prism DelegateCommand whose CanExecute is re-queried
            // whenever RemovedReportSectionsCount raises a change.
            this.PrintCmd = new AnalyticsDelegateCommand<object>(this.PrintCmdEx, SummaryAutomationIds.PrintAction);
            this.RemoveSectionCmd = new AnalyticsDelegateCommand<ReportSectionViewModel>(this.RemoveSectionCmdEx, SummaryAutomationIds.RemoveSectionAction);
            this.SelectSectionsToAddCmd = new global::Prism.Commands.DelegateCommand<object>(
                p => this.SelectSectionsToAddCmdEx(p),
                this.CanSelectSectionsToAddCmd)
                .ObservesProperty(() => this.RemovedReportSectionsCount);
            this.RestoreSectionsToDefaultCmd = new AnalyticsDelegateCommand
                (async () => await this.RestoreSectionsToDefaultCmdEx(), SummaryAutomationIds.RestoreSectionsToDefaultAction);
        }

        /// <summary>
        /// Re-caches the language and relabels the ear headers of two-sided sections in the viewed
        /// list only; hidden sections and single-column content are not touched here.
        /// </summary>
        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            SummaryModule.CachedReportLanguageId = _StringService.Language;

            if (ViewedReportSections == null)
            {
                return;
            }
            for (int i = 0; i < ViewedReportSections.Count; i++)
            {
                // Only sections built for EarSide.Both carry a LeftRightCenterSectionViewModel;
                // the cast skips any other content.
                LeftRightCenterSectionViewModel leftCenteredRightViewModel =
                    this.ViewedReportSections[i].SectionContent as LeftRightCenterSectionViewModel;
                if (leftCenteredRightViewModel != null)
                {
                    HeaderedContentViewModel leftViewModel = leftCenteredRightViewModel.ContentLeft as HeaderedContentViewModel;
                    HeaderedContentViewModel rightViewModel =
                        leftCenteredRightViewModel.ContentRight as HeaderedContentViewModel;
                    if (leftViewModel != null)
                    {
                        leftViewModel.SectionDisplayName =
                            this._StringService.GetStringValueByID((RunTimeStringIDs.LEFT_EAR).ToString(CultureInfo.InvariantCulture));
                    }

                    if (rightViewModel != null)
                    {
                        rightViewModel.SectionDisplayName =
                            this._StringService.GetStringValueByID((RunTimeStringIDs.RIGHT_EAR).ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// Runs once: it registers the runtime strings, creates the collections and, for
        /// non-combined reports, loads the arrangement synchronously. Combined reports are loaded
        /// afterwards by InitializeCombinedReport, which the report generators call right after
        /// Initialize.
        /// </summary>
        public override void Initialize()
        {
            if (!this.IsInitialized)
            {
                base.Initialize();
                base.AddStrings(typeof(RunTimeStringIDs));
                
                this.InstantiateReportSections();
                if (this._SummaryReportType != SummaryReportType.CombinedReport)
                {
                    this.InitializeReportArrangement();
                }
                this.IsInitialized = true;
            }
        }

        /// <summary>
        /// Awaits async setup of every loaded section, once. Initialize has to run first so that
        /// the collections exist and are filled.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                await InitializeReportSectionsAsync();
                IsInitializedAsync = true;
            }
        }

        /// <summary>
        /// Fires on every add, remove and clear of the hidden list, keeping the observed count
        /// current for the add command's CanExecute.
        /// </summary>
        private void RemovedReportSections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.RemovedReportSections != null)
            {
                this.RemovedReportSectionsCount = this.RemovedReportSections.Count;
            }
        }

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public override void Dispose()
        {
            // Events are detached first so that no reload handler runs while the collections are
            // being torn down.
            this.UnsubscribeDomainEvents();

            if (this.AvailableReportArrangements != null)
            {
                this.AvailableReportArrangements.Clear();
                this.AvailableReportArrangements = null;
            }

            if (this.RemovedReportSections != null)
            {
                this.RemovedReportSections.CollectionChanged -= this.RemovedReportSections_CollectionChanged;

                foreach (ReportSectionViewModel section in this.RemovedReportSections)
                {
                    if (section != null)
                    {
                        section.Dispose();
                    }
                }
                this.RemovedReportSections.Clear();
                this.RemovedReportSections = null;
            }

            if (this.ViewedReportSections != null)
            {
                // Detaching before Clear matters here: otherwise ReportSections_CollectionChanged
                // would save the arrangement to the user file with an empty Visible list.
                this.ViewedReportSections.CollectionChanged -= this.ReportSections_CollectionChanged;

                foreach (ReportSectionViewModel section in this.ViewedReportSections)
                {
                    if (section != null)
                    {
                        section.Dispose();
                    }
                }
                this.ViewedReportSections.Clear();
                this.ViewedReportSections = null;
            }

            base.Dispose();
        }

        private void UnsubscribeDomainEvents()
        {
            if (this._EventAggregator != null)
            {
                this._EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(this.OnConnectionEstablishedAsync);
                this._EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(this.OnInstrumentReadCompletedAsync);
                this._EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(this.OnProductActivated);
                this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(this.OnHostLoadCompletedAsync);
                this._EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(this.OnInitialFitCompletedAsync);
                this._EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(this.OnProductCleared);
                this._EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);
                this._EventAggregator.GetEvent<CombinedReportSectionEvent>().Unsubscribe(OnSummaryReportSectionEvent);
                this._EventAggregator.GetEvent<DomeUpdatedEvent>().Unsubscribe(OnDomeUpdatedEvent);
            }
            this.StringService.AfterLanguageChange -= OnAfterLanguageChange;
        }

        #endregion Construction / Destruction

        #region Member Functions

        /// <summary>
        /// Full load pipeline for non-combined reports. Each step runs only if the previous one
        /// succeeded, and a failure keeps whatever earlier steps set, for example an empty
        /// AvailableReportArrangements list. Setting SelectedReportArrangement inside
        /// LoadSelectedReportArrangementName is what fills the section collections;
        /// InitializeReportSections then sets them up synchronously.
        /// </summary>
        private void InitializeReportArrangement()
        {
            bool success = false;

            // FIrst try to load the report from the last save location.
            success = LoadReportInfo();
            if (!success)
            {
                // Otherwise try to load from the assembly resource.
                success = LoadReportInfoFromAssembly();
            }
            if (success)
            {
                // The resource load reports success unconditionally, so from here on only the
                // report-type element and its contents can stop the chain.
                success = this.LoadReportInfoForReportType();
            }

            if (success)
            {
                success = this.LoadReportTypeSettings();
            }

            if (success)
            {
                success = this.LoadAvailableReportArrangementNames();
            }

            if (success)
            {
                success = this.LoadSelectedReportArrangementName();
            }

            if (success)
            {
                // The Default arrangement is kept for restoring, and its result does not stop
                // section initialization.
                this.LoadReportArrangementXElement(DEFAULT_SECTIONS, out this._DefaultReportArrangementXElement);
            }

            if (success)
            {
                this.InitializeReportSections();
            }
        }

        /// <summary>
        /// Loads only the document and the report type element; arrangement settings and names come
        /// from the overload that takes a section name.
        /// </summary>
        public bool InitializeCombinedReport()
        {
            bool success = false;

            // FIrst try to load the report from the last save location.
            success = LoadReportInfo();
            if (!success)
            {
                // Otherwise try to load from the assembly resource.
                success = LoadReportInfoFromAssembly();
            }
            if (success)
            {
                success = this.LoadReportInfoForReportType();
            }
            
            return success;
        }

        /// <summary>
        /// Reloads the document only when none is held. Otherwise it just reselects the report type
        /// element, so in-memory edits made since the last load are kept.
        /// </summary>
        public bool InitializeCombinedReport(string sectionName)
        {
            bool success = false;

            if (this._ReportInfoRootXElement == null)
            {
                success = InitializeCombinedReport();
            }
            else
            {
                success = this.LoadReportInfoForReportType();
            }

            // Short-circuit chain: each loader runs only if the previous one succeeded.
            return success && LoadCombinedReportSection(sectionName) && LoadReportTypeSettings(this._CombinedReportSectionTypeXElement)
                   && LoadAvailableReportArrangementNames(this._CombinedReportSectionTypeXElement) &&
                   LoadSelectedReportArrangementName(this._CombinedReportSectionTypeXElement) && LoadReportArrangementXElement(DEFAULT_SECTIONS, out this._DefaultReportArrangementXElement);
        }

        /// <summary>
        /// Selects the named child of the report type element, for example Layout_Sections. An
        /// absent or empty child returns false; a null result makes LoadReportArrangementXElement
        /// fall back to _ReportTypeXElement.
        /// </summary>
        private bool LoadCombinedReportSection(string sectionName)
        {
            bool success = true;

            this._CombinedReportSectionTypeXElement = this._ReportTypeXElement.Element(sectionName);

            if (this._CombinedReportSectionTypeXElement == null || this._CombinedReportSectionTypeXElement.IsEmpty)
            {
                _Logger.Log("Summary screen " + sectionName + " sections could not be found in ReportInfo.xml file, summary screen " +
                    sectionName + " tab will be blank.", Category.Info);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reads the first existing file of the per-user and shared files; it fails when neither
        /// exists or the content is rejected as outdated.
        /// </summary>
        private bool LoadReportInfo()
        {
            String savedSummarySections = this.SelectReportInfoFilePath();
            return this.LoadReportInfoFromPath(savedSummarySections);
        }


        /// <summary>
        /// Stores the per-user path as a side effect for all later saves, then prefers the per-user
        /// file over the one under CommonApplicationData. It returns an empty string when neither
        /// exists, which File.Exists in LoadReportInfoFromPath reports as not found.
        /// </summary>
        private string SelectReportInfoFilePath()
        {
            // Assume our path is set up the way LoadReportInfoFromPath() expects
            AssemblyInfo assemblyInfo = new AssemblyInfo(null);

            // Load the UserFile
            this._SummaryArrangementsPathAndNameUser = Path.Combine(assemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), true, true, false, AssemblyInfo.VersionType.MajorMinor, true), SUMMARY_ARRANGEMENTS_FILE_NAME);

            // Load the NetworkUserFile
            String sessionSettingsDirPath = assemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true, true, false, AssemblyInfo.VersionType.MajorMinor, true);
            String summaryArrangementsPathAndNameNetworkUser = Path.Combine(sessionSettingsDirPath, SUMMARY_ARRANGEMENTS_FILE_NAME);

            if (File.Exists(this._SummaryArrangementsPathAndNameUser))
            {
                return this._SummaryArrangementsPathAndNameUser;
            }
            if (File.Exists(summaryArrangementsPathAndNameNetworkUser))
            {
                return summaryArrangementsPathAndNameNetworkUser;
            }
                
            return string.Empty;                     
        }

        private bool LoadReportInfoFromPath(String pathAndNameOfReportInfo)
        {
            bool success = true;
            
            if (!File.Exists(pathAndNameOfReportInfo))
            {
                _Logger.Log("SummaryReportInfo.xml file not found, default summary screen will be used.", Category.Info);
                success = false;
            }
            else
            {
                // The field is assigned before validation, so a rejected file stays in
                // _ReportInfoRootXElement until the caller's fallback reloads from the resource.
                this._ReportInfoRootXElement = XElement.Load(pathAndNameOfReportInfo);

                // A file lacking the combined report structure or the wireless accessories
                // features section counts as outdated and is ignored in favour of the embedded
                // default.
                if (this._ReportInfoRootXElement == null || this._ReportInfoRootXElement.IsEmpty || 
                    !IsSummaryReportUpToDate(this._ReportInfoRootXElement))
                {
                    _Logger.Log("SummaryReportInfo.xml file could not be parsed, default summary screen will be used.", Category.Info);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// iterates through all the selected summary report sections, and if it finds a section with Wireless Accessories Features
        /// the report is considered as updated
        /// </summary>
        private bool IsSummaryReportUpToDate(XElement reportInfoRoot)
        {
            // check if combined report sections are still not added
            bool notAdded = !_ReportInfoRootXElement.Elements(COMBINED_REPORT).Any();
            // check whether the combined report print settings exist
            bool upToDate = _ReportInfoRootXElement.XPathSelectElement(
                $"{COMBINED_REPORT}/{LAYOUT_SECTIONS}/{PRINT_SETTINGS_SECTION}")!= null;


            // The checks read _ReportInfoRootXElement, which LoadReportInfoFromPath assigns just
            // before calling this method.
            var reportArrangement = _ReportInfoRootXElement?.Elements(CLINICIAN_REPORT)?.Elements(REPORT_ARRANGEMENT_STRING);

            // Being up to date takes three things: a CombinedReportSections element, its
            // Layout_Sections/PrintSettings child, and a WIRELESS_ACCESSORIES_FEATURES section in
            // the Visible or Hidden list of a ClinicianReportSections arrangement. A file with the
            // features ID only under the patient report still counts as outdated.
            if (!notAdded && upToDate == true)
            {
                return reportArrangement?.Elements(VISIBLE_STRING)?.Elements(SECTION_STRING)?.Any(e => e.Value == WIRELESS_ACCESSORIES_FEATURES) == true
                        || reportArrangement?.Elements(HIDDEN_STRING)?.Elements(SECTION_STRING)?.Any(e => e.Value == WIRELESS_ACCESSORIES_FEATURES) == true;
            }
            return false;
        }

        /// <summary>
        /// Loads the default document from this assembly's embedded resource through a pack URI.
        /// Unlike LoadReportInfoFromPath, it reports success without validating the content.
        /// </summary>
        private bool LoadReportInfoFromAssembly()
        {
            bool success = true;

            // Load the default one from assembly
            Uri resourceUri = new Uri("pack://application:,,,/CyveZo.Fuse2.Summary;component/Resources/SummaryReportInfo.xml");
            StreamResourceInfo streamInfo = Application.GetResourceStream(resourceUri);

            this._ReportInfoRootXElement = XElement.Load(streamInfo.Stream);

            return success;
        }

        /// <summary>
        /// Picks the root child named by _ReportType; a missing or empty child fails and leaves
        /// _ReportTypeXElement null or empty for every later query.
        /// </summary>
        private bool LoadReportInfoForReportType()
        {
            bool success = true;

            this._ReportTypeXElement = this._ReportInfoRootXElement.Element(this._ReportType);

            if (this._ReportTypeXElement == null || this._ReportTypeXElement.IsEmpty)
            {
                _Logger.Log("Summary screen " + this._ReportType + " sections could not be found in ReportInfo.xml file, summary screen " +
                    this._ReportType + " tab will be blank.", Category.Info);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Reads IsDisplayOnly and CanReorderSections from the given element, or from the report
        /// type element when none is passed, and needs both attributes to exist. A value that
        /// Boolean.TryParse rejects becomes false, for example IsDisplayOnly="yes".
        /// </summary>
        private bool LoadReportTypeSettings(XElement rootElement = null)
        {
            bool success = true;

            if (rootElement == null)
            {
                rootElement = this._ReportTypeXElement;
            }

            XAttribute isDisplayOnlyAttribute = rootElement.Attribute(IS_DISPLAY_ONLY_STRING);
            XAttribute canReorderSectionsAttribute = rootElement.Attribute(CAN_REORDER_SECTIONS_STRING);

            if (isDisplayOnlyAttribute == null || canReorderSectionsAttribute == null)
            {
                _Logger.Log("Summary screen " + this._ReportType + "could not load report settings, summary screen will be blank.", Category.Info);
                success = false;
            }
            else
            {
                bool isDisplayOnly = false;
                Boolean.TryParse(isDisplayOnlyAttribute.Value, out isDisplayOnly);
                this.IsDisplayOnly = isDisplayOnly;

                isDisplayOnly = false;
                Boolean.TryParse(canReorderSectionsAttribute.Value, out isDisplayOnly);
                this.CanReorderSections = isDisplayOnly;
            }

            return success;
        }

        /// <summary>
        /// Fills AvailableReportArrangements with the ArrangementName of every ReportArrangement
        /// under the element, in document order, then drops the first entry named Default. For
        /// example, Default, Standard, Custom gives Standard, Custom. A ReportArrangement without
        /// ArrangementName makes the Value access throw.
        /// </summary>
        private bool LoadAvailableReportArrangementNames(XElement rootElement = null)
        {
            bool success = true;
            if (rootElement == null)
            {
                rootElement = this._ReportTypeXElement;
            }
            if (this.AvailableReportArrangements == null)
            {
                this.AvailableReportArrangements = new ObservableCollection<String>();
            }
            this.AvailableReportArrangements.Clear();
            rootElement.Descendants(REPORT_ARRANGEMENT_STRING).ToList().ForEach
                (
                reportArrangement => this.AvailableReportArrangements.Add(reportArrangement.Attribute(ARRANGEMENT_NAME_STRING).Value)
                );

            // Remove the default arrangement - so that we don't have to later
            this.AvailableReportArrangements.Remove(DEFAULT_SECTIONS);

            if (this.AvailableReportArrangements.Count == 0)
            {
                _Logger.Log("No report arrangements were found, summary screen  " +
                    this._ReportType + " will be blank.", Category.Info);
                success = false;
            }
            return success;
        }

        private bool LoadSelectedReportArrangementName(XElement rootElement = null)
        {
            bool success = true;
            if (rootElement == null)
            {
                rootElement = this._ReportTypeXElement;
            }

            // Finds the position of the first ReportArrangement whose IsSelected reads true in any
            // letter case, counted over all arrangements, Default included.
            int indexOfSelectedReportArrangement =
                rootElement.Descendants(REPORT_ARRANGEMENT_STRING).ToList().
                FindIndex(reportArrangement => reportArrangement.Attribute(IS_SELECTED_STRING).Value.ToLower() == "true");

            if (indexOfSelectedReportArrangement != -1)
            {
                // Subtracting one accounts for Default having been removed from
                // AvailableReportArrangements, which lines up when Default is the first
                // arrangement. For example, Default, Standard, Custom with Custom selected gives
                // position 2 and AvailableReportArrangements[1], Custom. Assigning the property
                // then loads that arrangement and saves the flags.
                this.SelectedReportArrangement = this.AvailableReportArrangements[indexOfSelectedReportArrangement - 1];
            }
            else
            {
                _Logger.Log("Selected report arrangement was not found, summary screen  " +
                    this._ReportType + " will be blank.", Category.Info);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Looks up an arrangement by name, under the combined section element when one has been
        /// chosen and otherwise under the report type element; First takes the earliest arrangement
        /// with that name.
        /// </summary>
        private bool LoadReportArrangementXElement(String nameOfReportArrangementToLoad,
            out XElement loadedReportArrangementXElement)
        {
            bool success = true;

            XElement rootElementToLoadFrom = this._CombinedReportSectionTypeXElement ?? this._ReportTypeXElement;

            if (rootElementToLoadFrom == null || String.IsNullOrEmpty(nameOfReportArrangementToLoad))
            {
                loadedReportArrangementXElement = null;

                _Logger.Log("Could not load report sections, summary screen  " +
                    this._ReportType + " will be blank.", Category.Info);
                success = false;
            }
            else
            {
                loadedReportArrangementXElement = rootElementToLoadFrom.Descendants(REPORT_ARRANGEMENT_STRING).Where(
                    reportArrangement => reportArrangement.Attribute(ARRANGEMENT_NAME_STRING).Value == nameOfReportArrangementToLoad).First();

                if (loadedReportArrangementXElement == null || loadedReportArrangementXElement.IsEmpty)
                {
                    _Logger.Log("Could not load report sections, summary screen  " +
                        this._ReportType + " will be blank.", Category.Info);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Rebuilds both collections from the Visible and Hidden parts of an arrangement element,
        /// in document order. The save handler is detached during the rebuild so that clearing and
        /// refilling do not write a half-built arrangement back to the file; it is reattached at
        /// the end.
        /// </summary>
        public bool LoadReportSectionsFromXElement(XElement xElementToLoadFrom)
        {
            bool success = true;

            if (this.ViewedReportSections != null)
            {
                this.ViewedReportSections.CollectionChanged -= this.ReportSections_CollectionChanged;
            }
            this.ViewedReportSections.Clear();
            this.RemovedReportSections.Clear();


            // Every descendant of a Visible element is treated as a section, and content view
            // models are generated for each one.
            xElementToLoadFrom.Descendants(VISIBLE_STRING).Descendants().ToList().ForEach
                (
                    sectionI => this.ViewedReportSections.Add(
                                CreateReportSectionViewModelFromXElement(sectionI, true))
                );

            xElementToLoadFrom.Descendants(HIDDEN_STRING).Descendants().ToList().ForEach
                (
                    sectionI => this.RemovedReportSections.Add(
                                CreateReportSectionViewModelFromXElement(sectionI, true))
                );

            if (this.ViewedReportSections != null)
            {
                this.ViewedReportSections.CollectionChanged += this.ReportSections_CollectionChanged;
            }

            return success;
        }

        /// <summary>
        /// Synchronous per-section setup for shown and hidden sections alike;
        /// InitializeReportSectionsAsync is the async counterpart that callers await separately.
        /// </summary>
        private void InitializeReportSections()
        {
            // Go through all the loaded sections, and tell them to set themselves up
            if (this.ViewedReportSections != null)
            {
                foreach (var reportSection in this.ViewedReportSections.AsEnumerable())
                {
                    reportSection.Initialize();
                }
            }

            if (this.RemovedReportSections != null)
            {
                foreach (var reportSection in this.RemovedReportSections.AsEnumerable())
                {
                    reportSection.Initialize();
                }
            }
        }

        /// <summary>
        /// Awaits each section in turn, so sections initialize one after another and not
        /// concurrently.
        /// </summary>
        private async Task InitializeReportSectionsAsync()
        {
            if (this.ViewedReportSections != null)
            {
                foreach (var reportSection in this.ViewedReportSections.AsEnumerable())
                {
                    await reportSection.InitializeAsync();
                }
            }

            if (this.RemovedReportSections != null)
            {
                foreach (var reportSection in this.RemovedReportSections.AsEnumerable())
                {
                    await reportSection.InitializeAsync();
                }
            }
        }

        /// <summary>
        /// For a collection supplied by the caller, runs the synchronous and then the async setup
        /// of each section, one section at a time; a null collection does nothing.
        /// </summary>
        public async Task InitializeReportSectionsAsync(ObservableCollection<ReportSectionViewModel> collection)
        {
            if (collection != null)
            {
                foreach (ReportSectionViewModel sectionI in collection)
                {
                    sectionI.Initialize();
                    await sectionI.InitializeAsync();
                }
            }
        }

        /// <summary>
        /// Writes the current in-memory order of both collections into the selected arrangement's
        /// Visible and Hidden children, replacing their old contents, then saves the whole
        /// document. _SelectedReportArrangementXElement has to have both children.
        /// </summary>
        public void SaveSelectedReportArrangementToPath(String pathToSaveTo)
        {
            if (this._ReportTypeXElement != null)
            {
                // Save the Visible Elements
                XElement selectedReportArrangementVisibleElements = this._SelectedReportArrangementXElement.Element(VISIBLE_STRING);
                selectedReportArrangementVisibleElements.RemoveNodes();

                // CreateXElementFromReportSectionViewModel may rename an environmental optimizer
                // section back to its base ID while writing it.
                this.ViewedReportSections.ToList().ForEach(sectionI=>
                    selectedReportArrangementVisibleElements.Add(CreateXElementFromReportSectionViewModel(sectionI))
                    );

                // Save the Hidden Elements
                XElement selectedReportArrangementHiddenElements = this._SelectedReportArrangementXElement.Element(HIDDEN_STRING);
                selectedReportArrangementHiddenElements.RemoveNodes();

                this.RemovedReportSections.ToList().ForEach(sectionI =>
                    selectedReportArrangementHiddenElements.Add(CreateXElementFromReportSectionViewModel(sectionI))
                    );

                this._ReportInfoRootXElement.Save(pathToSaveTo);
            }
        }

        /// <summary>
        /// Marks as selected exactly the arrangements whose name equals SelectedReportArrangement
        /// and all others as not selected, then saves. For example, Standard and Custom with Custom
        /// selected become IsSelected false and true.
        /// </summary>
        private void SaveWhichReportArrangementIsSelected(String pathOfFileToSaveTo)
        {
            if (this._ReportTypeXElement != null)
            {
                this._ReportTypeXElement.Descendants(REPORT_ARRANGEMENT_STRING).ToList().ForEach(
                        reportArrangement =>
                            reportArrangement.Attribute(IS_SELECTED_STRING).Value = reportArrangement.Attribute(ARRANGEMENT_NAME_STRING).Value == this.SelectedReportArrangement ? "true" : "false"
                    );

                this._ReportInfoRootXElement.Save(pathOfFileToSaveTo);
            }

        }

        /// <summary>
        /// Produces a PDF of the combined report: it switches this instance to combined mode, loads
        /// layout sections on first use, and opens the hidden renderer dialog. It returns the file
        /// path written when the dialog closes, or an empty string when nothing was saved.
        /// </summary>
        public async Task<string> GenerateReport(SummaryReportSubType reportSubType = SummaryReportSubType.Clinician, ReportGenerationType reportGenerationType = ReportGenerationType.Downloading, bool noFontChange = false)
        {
            //set report subtype 
            SummaryReportType = SummaryReportType.CombinedReport;
            ReportSubType = reportSubType;

            // First use needs Initialize, then the layout section load, then async section setup,
            // in that order; Initialize itself skips the arrangement load for combined reports.
            if (!IsInitialized)
            {
                Initialize();
                InitializeCombinedReport(LAYOUT_SECTIONS);
                await InitializeAsync();
            }

            IDialogParameters parameters = CreateDefaultDialogParameters(reportSubType, reportGenerationType, noFontChange);

            // CompletionSource to await the dialog close + reading of document.Path
            var tcs = new TaskCompletionSource<string>();

            // The continuation converts the document and completes the task source, so the outer
            // method returns only after the conversion has run, not merely when ShowAsync returns.
            Func<IDialogResult, Task> continuation = async (IDialogResult x) =>
            {
                var path = await this.OnGeneratedReportClosed(x);

                tcs.TrySetResult(path);
            };

            //Summary Item has same name as the Prism ViewName for the Combined Report View.
            await this.CyveZoDialogService?.ShowAsync("CombinedReportGeneratedView", parameters, continuation, false, "HiddenRendererDialogWindow");

            //Await the result of our continuation
            return await tcs.Task;
        }

        /// <summary>
        /// Does the same first-use setup as GenerateReport, but uses caller-supplied dialog
        /// parameters and window name. It returns the FixedDocument the dialog places in its result
        /// under Report, or null when there is none.
        /// </summary>
        public async Task<FixedDocument> GenerateReportToXps(SummaryReportSubType reportSubType, ReportGenerationType reportGenerationType, IDialogParameters dialogParameters, string? windowName = null)
        {
            SummaryReportType = SummaryReportType.CombinedReport;
            ReportSubType = reportSubType;

            if (!IsInitialized)
            {
                Initialize();
                InitializeCombinedReport(LAYOUT_SECTIONS);
                await InitializeAsync();
            }

            // CompletionSource to await the dialog close + reading of document.Path
            var tcs = new TaskCompletionSource<FixedDocument>();

            Func<IDialogResult, Task> continuation = (IDialogResult x) =>
            {
                FixedDocument? doc = x?.Parameters?.SafeTryGetValue<FixedDocument>("Report");
                tcs.TrySetResult(doc);
                return Task.CompletedTask;
            };

            //Summary Item has same name as the Prism ViewName for the Combined Report View.
            await this.CyveZoDialogService?.ShowAsync("CombinedReportGeneratedView", dialogParameters, continuation, false, windowName);

            return await tcs.Task;
        }

        /// <summary>
        /// Builds the dialog parameters. The title uses the clinician report string only for
        /// Clinician, so Patient and Both both get the patient title; PrintPreview is true only for
        /// the Previewing generation type.
        /// </summary>
        private IDialogParameters CreateDefaultDialogParameters(SummaryReportSubType reportSubType, ReportGenerationType reportGenerationType, bool noFontChange)
        {
            var title = reportSubType == SummaryReportSubType.Clinician ? this.GetPhysicalString(RunTimeStringIDs.CLINICIAN_REPORT) : this.GetPhysicalString(RunTimeStringIDs.PATIENT_REPORT);

            var parameters = new DialogParameters
            {
                { "Title", this.GetString(RunTimeStringIDs.PRINT_PREVIEW) },
                { "IgnoreBlur", true },
                { "DialogId", "ReportDialog" },
                { "ReportLanguage", this._StringService.Language },
                { "SessionLanguage", this._StringService.Language },
                { "ReportType", reportSubType },
                { "ReportLargeFont", false },
                { "ReportNoFontChange", noFontChange },
                { "PrintPreview", reportGenerationType == ReportGenerationType.Previewing },
                { "CloseButtonText", string.Empty },
                { "PrintButtonText", string.Empty },
                { "ReportTitleText", title },
            };
            return parameters;
        }
       
        /// <summary>
        /// Converts the dialog's Report document to XPS bytes and hands them to the PDF runner. The
        /// target folder is the cached save location, or the downloads folder when none is cached;
        /// it is created if absent and cached for next time. Any exception is logged and an empty
        /// path is returned.
        /// </summary>
        private async Task<string> OnGeneratedReportClosed(IDialogResult result)
        {
            string fullFilePath = string.Empty;

            try
            {
                FixedDocument? documentToConvert = result?.Parameters?.SafeTryGetValue<FixedDocument>("Report");
                if(documentToConvert is not null)
                {
                    byte[] xpsData = XpsToPdfRunner.FixedDocumentToXpsBytes(documentToConvert, this._Logger);

                    if (xpsData != null)
                    {
                        string? chosenDirectory = !string.IsNullOrEmpty(SummaryModule.CachedPDFSaveLocation)
                            ? SummaryModule.CachedPDFSaveLocation
                            : NativeMethods.GetDownloadsFolder();

                        if (!Directory.Exists(chosenDirectory))
                        {
                            Directory.CreateDirectory(chosenDirectory);
                        }

                        if (!string.IsNullOrEmpty(chosenDirectory))
                        {
                            if (!string.Equals(chosenDirectory, SummaryModule.CachedPDFSaveLocation,
                                    StringComparison.Ordinal))
                            {
                                SummaryModule.CachedPDFSaveLocation = chosenDirectory;
                            }
                        }

                        var reportType = result.Parameters.SafeTryGetValue<SummaryReportSubType>("ReportType");
                        // The name joins the report type, the patient ID (blank when there is no
                        // patient) and the local time formatted yyyy-MM-dd-HH-mm-ss, giving for
                        // example Clinician_PatientId7_ followed by that timestamp and .pdf.
                        var fileName =
                            $"{reportType}_PatientId{_SessionProperties?.Patient?.PatientId}_{DateTime.UtcNow.ToLocalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}.pdf".Trim();
                        fullFilePath = Path.Combine(chosenDirectory, fileName);

                        await this._XpsToPdfRunner.SaveXpsToPdf(xpsData, fullFilePath, "Save Report");
                        xpsData = null;
                    }
                }
                
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return fullFilePath;
        }


        private object GenerateReportSectionViewModelContent(string sectionNameStringID, EarSide earSide, SectionType sectionType)
        {
            object resultViewModel;

            // Only EarSide.None and EarSide.Both produce content. Any other side gives null
            // content.
            if (earSide == EarSide.None)
            {
                // Single-column sections get their content for EarSide.None directly, with no ear
                // header.
                resultViewModel = this.GetViewModelFromStringID(sectionNameStringID, EarSide.None);
            }
            else if (earSide == EarSide.Both)
            {
                LeftRightCenterSectionViewModel leftCenteredRightViewModel = new LeftRightCenterSectionViewModel();
                leftCenteredRightViewModel.ReportType = this.SummaryReportType;

                // Patient sections put the right ear in the left column and the left ear in the
                // right column; every other section type puts the left ear on the left.
                if (sectionType == SectionType.Patient)
                {
                    leftCenteredRightViewModel.ContentLeft = this.GenerateHeaderedContentViewModelForSide(sectionNameStringID, EarSide.Right);
                    leftCenteredRightViewModel.ContentRight = this.GenerateHeaderedContentViewModelForSide(sectionNameStringID, EarSide.Left);
                }
                else
                {
                    leftCenteredRightViewModel.ContentLeft = this.GenerateHeaderedContentViewModelForSide(sectionNameStringID, EarSide.Left);
                    leftCenteredRightViewModel.ContentRight = this.GenerateHeaderedContentViewModelForSide(sectionNameStringID, EarSide.Right);
                }
                leftCenteredRightViewModel.ContentCenter = this.GenerateContentViewModelForCenter(sectionNameStringID);

                resultViewModel = leftCenteredRightViewModel;
            }
            else
            {
                resultViewModel = null;
            }

            return resultViewModel;
        }

        /// <summary>
        /// Centre content exists only for INSTRUMENTS on fitting summary and patient reports, where
        /// it is a programs list built for EarSide.None; every other section gets null.
        /// </summary>
        private Object GenerateContentViewModelForCenter(string sectionNameStringID)
        {
            // default to no viewable content
            return sectionNameStringID == INSTRUMENTS && (this.SummaryReportType == SummaryReportType.FittingSummary ||
                                        this.SummaryReportType == SummaryReportType.Patient)
                ? new ProgramsSummaryListViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, EarSide.None, this._FittingFrameWorkAPI.SessionProperties, 
                          this._FittingFrameWorkAPI.Programs, this._PreferenceService) 
                : null;
        }

        /// <summary>
        /// INSTRUMENTS gets an instrument header that is told whether this side is the CROS
        /// transmit side; other sections get a plain header. In both cases the body comes from
        /// GetViewModelFromStringID for that side.
        /// </summary>
        private HeaderedContentViewModel GenerateHeaderedContentViewModelForSide(string sectionNameStringID, EarSide earSide)
        {
            HeaderedContentViewModel headeredContentViewModel = null;

            if (sectionNameStringID == INSTRUMENTS)
            {
                // Switch left and right (RX & TX) sides.
                var isBurstReversed = this._FittingFrameWorkAPI?.SessionProperties?.FittingType == FittingTypes.CROS
                    && this._CrosBiCrosHandler!.IsTxSide(earSide);
                headeredContentViewModel = new InstrumentHeaderedContentViewModel(this._StringService,
                                                        this.CyveZoDialogService, this.SummaryReportType, earSide,
                                                        isBurstReversed);
            }
            else
            {
                headeredContentViewModel = new HeaderedContentViewModel(this._StringService,
                                                        this.CyveZoDialogService, this.SummaryReportType, earSide);
            }

            headeredContentViewModel.SectionContent = this.GetViewModelFromStringID(sectionNameStringID, earSide);

            return headeredContentViewModel;
        }

        /// <summary>
        /// Builds a section view model from a Section element. EarSide and IsEditable must be
        /// present and valid, or Enum.Parse and Boolean.Parse throw; IsSelected defaults to false,
        /// and SectionType and SectionId are applied only when they parse.
        /// </summary>
        private ReportSectionViewModel CreateReportSectionViewModelFromXElement(XElement reportSectionElement, bool generateContent)
        {
            ReportSectionViewModel resultReportSectionViewModel =
                new ReportSectionViewModel(this.StringService, this.CyveZoDialogService, this.SummaryReportType, EarSide.None);
            // Sections are draggable on every report type except the fitting summary, and sections
            // built here are never deletable.
            resultReportSectionViewModel.IsDraggable = this.SummaryReportType != SummaryReportType.FittingSummary;
            resultReportSectionViewModel.IsSectionDeletable = false;

            resultReportSectionViewModel.IsSectionEditable = Boolean.Parse(reportSectionElement.Attribute(IS_EDITABLE_STRING).Value);
            resultReportSectionViewModel.SectionNameStringID = reportSectionElement.Value;
            resultReportSectionViewModel.ReportGenerationType = this.ReportGenerationType;
            EarSide earSide = (EarSide)Enum.Parse(typeof(EarSide), reportSectionElement.Attribute(EAR_SIDE_STRING).Value);
            resultReportSectionViewModel.IsSelected = Boolean.Parse(reportSectionElement.Attribute(IS_SELECTED_STRING)?.Value ?? false.ToString());

            XAttribute sectionType = reportSectionElement.Attribute(SECTION_TYPE_ATTRIBUTE);
            if (!string.IsNullOrEmpty(sectionType?.Value) && Enum.TryParse(sectionType?.Value, out SectionType parsedSectionType))
            {
                // The class-wide _SectionType is updated before content is generated so that
                // AcceptanceManagerViewModel receives this section's type; a section without the
                // attribute reuses the value parsed last.
                _SectionType = parsedSectionType;
                resultReportSectionViewModel.SectionType = parsedSectionType;
            }

            var sectionId = reportSectionElement.Attribute(SECTION_ID_ATTRIBUTE);
            if (!string.IsNullOrEmpty(sectionId?.Value) && Enum.TryParse<CombinedReportSectionId>(sectionId?.Value, out var parsedSectionId))
            {
                resultReportSectionViewModel.SectionID = parsedSectionId;
            }

            // This may rename the display ID to ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY, but content
            // below is still generated from the element's original text.
            UpdateSectionNameForEnvironmentalOptimizer(reportSectionElement, resultReportSectionViewModel, earSide);

            if (generateContent)
            {
                resultReportSectionViewModel.SectionContent = this.GenerateReportSectionViewModelContent(reportSectionElement.Value, earSide, resultReportSectionViewModel.SectionType);
            }

            return resultReportSectionViewModel;
        }

        /// <summary>
        /// For the environmental optimizer gain section, switches the view model's ID to the
        /// gain-only variant when the fitted products count as adjustable. CROS fittings look only
        /// at the product on _CrosBiCrosHandler.RxSide, which must exist and not be Prestige20.
        /// Other fittings need products on both sides with at least one not at Prestige20; left
        /// Prestige20 with right at another price point is adjustable, a single fitted side is not.
        /// </summary>
        private void UpdateSectionNameForEnvironmentalOptimizer(XElement reportSectionElement,
            ReportSectionViewModel reportSectionViewModelI, EarSide side)
        {
            if (reportSectionElement.Value == ENVIRONMENTAL_OPTIMIZER_GAIN)
            {
                // check for product
                IActiveProduct? activeProduct = null;
                bool isAdjustable = false;
                if (_FittingFrameWorkAPI.SessionProperties.FittingType == FittingTypes.CROS && _CrosBiCrosHandler != null)
                {
                    activeProduct = _FittingFrameWorkAPI.SessionProperties.GetActiveProduct(_CrosBiCrosHandler.RxSide);
                    isAdjustable =
                        activeProduct is not null &&
                        (activeProduct.ProductStore as Product)?.PricePoint != PricePoint.Prestige20;
                }
                else
                {
                    var productLeft = _FittingFrameWorkAPI.SessionProperties.LeftActiveProduct?.ProductStore as Product;
                    var productRight = _FittingFrameWorkAPI.SessionProperties.RightActiveProduct?.ProductStore as Product;
                    isAdjustable = productLeft is not null && productRight is not null &&
                                   (productLeft.PricePoint != PricePoint.Prestige20 ||
                                    productRight.PricePoint != PricePoint.Prestige20);
                }

                if (isAdjustable)
                {
                    reportSectionViewModelI.SectionNameStringID = ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY;
                }
            }
        }

        /// <summary>
        /// Turns a section back into XML, first restoring the gain-only ID to the base gain ID so
        /// the stored text is what UpdateSectionNameForEnvironmentalOptimizer expects on reload.
        /// This also renames the live view model.
        /// </summary>
        private XElement CreateXElementFromReportSectionViewModel(ReportSectionViewModel section)
        {
            if (section.SectionNameStringID == ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY)
            {
                section.SectionNameStringID = ENVIRONMENTAL_OPTIMIZER_GAIN;
            }

            XElement resultXElement = new XElement(SECTION_STRING, section.SectionNameStringID);
            // EarSide is inferred from the content type: two-sided content gives Both and anything
            // else gives None, so a section whose content is null is written back as None.
            EarSide side = EarSide.None;
            if (section.SectionContent is ReportSectionBase)
            {
                side = EarSide.None;
            }
            else if (section.SectionContent is LeftRightCenterSectionViewModel)
            {
                side = EarSide.Both;
            }
            resultXElement.Add(new XAttribute(EAR_SIDE_STRING, side.ToString()));
            resultXElement.Add(new XAttribute(IS_EDITABLE_STRING, section.IsSectionEditable.ToString()));
            // Combined report sections also store SectionType, IsSelected and SectionId, which the
            // XPath filters and CreateReportSectionViewModelFromXElement read back.
            if (this._SummaryReportType == SummaryReportType.CombinedReport)
            {
                resultXElement.Add(new XAttribute(SECTION_TYPE_ATTRIBUTE, section.SectionType.ToString()));
                resultXElement.Add(new XAttribute(IS_SELECTED_STRING, section.IsSelected.ToString()));
                resultXElement.Add(new XAttribute(SECTION_ID_ATTRIBUTE, section.SectionID.ToString()));
            }

            return resultXElement;
        }

        /// <summary>
        /// Retrieves the visible ReportSectionViewModels of the selected arrangement for the given sectionName.
        /// </summary>
        /// <param name="sectionName">String name of the section to retrieve</param>
        /// <returns>List of ReportSectionViewModel, empty if not found</returns>
        public List<ReportSectionViewModel> GetReportSection(string sectionName)
        {
            List<ReportSectionViewModel> reportSectionList = new List<ReportSectionViewModel>();
            // Uses the first Visible element under a selected arrangement of the named child. Each
            // call builds new view models with generated content; ClearAllLayoutSections disposes
            // the ones it gets.
            var reportSelection =
                _ReportTypeXElement.XPathSelectElement(
                    sectionName + "/ReportArrangement[@IsSelected='true']/Visible");
            if (reportSelection is not null)
            {
                reportSelection.XPathSelectElements("./Section").ToList().ForEach(
                    x => reportSectionList.Add(CreateReportSectionViewModelFromXElement(x, true)));
            }
            return reportSectionList;
        }

        /// <summary>
        /// Retrieves the boolean value of CanReorderSection attribute for a report.
        /// </summary>
        /// <param name="sectionName">String name of the section to check.</param>
        /// <returns>True if ReportSection can be reordered, False otherwise.</returns>
        public bool CanReorderSection(string sectionName)
        {
            // sectionName is an XPath relative to the report type element, for example
            // Layout_Sections.
            XElement report = this._ReportTypeXElement.XPathSelectElement(sectionName ?? "");
            bool reorder = false;
            if (report != null)
            {
                // The explicit conversion reads the attribute as an XML boolean, and a missing
                // attribute gives false. The result is also stored in CanReorderSections as a side
                // effect.
                reorder = (bool?)report.Attribute(CAN_REORDER_SECTIONS_STRING) ?? false;
            }
            CanReorderSections = reorder;

            return reorder;
        }


        /// <summary>
        /// Maps a section string ID to a new content view model wired to the matching fitting
        /// framework handlers. An ID without a case, ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY among them,
        /// gives null content.
        /// </summary>
        private object GetViewModelFromStringID(String stringID, EarSide earSide)
        {
            object viewModelForStringID;
            switch (stringID)
            {
                case ACCEPTANCE_MANAGER:
                    viewModelForStringID = new AcceptanceManagerViewModel(
                        this._StringService, this.CyveZoDialogService, this.SummaryReportType, this._SectionType, earSide, this._FittingFrameWorkAPI.Satisfy, this._EventAggregator);
                    break;
                case CLINIC_INFORMATION:
                    viewModelForStringID = new ClinicInfoViewModel(this._StringService, this.CyveZoDialogService, this._PreferenceService, this._EventAggregator, this.SummaryReportType, earSide);
                    break;
                case AUDIOGRAMS:
                    viewModelForStringID = new AudiogramViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties);
                    break;
                case CHECKLIST:
                    viewModelForStringID = new ChecklistViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case DEVICE_CONTROLS:
                    viewModelForStringID = new DeviceControls(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.Features, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.CrosBiCrosHandler??null, this._EventAggregator);
                    break;
                case EAR_TO_EAR:
                    viewModelForStringID = new EarToEarViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.EarToEar, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case ENVIRONMENTAL_OPTIMIZER_GAIN:
                    viewModelForStringID = new EnvironmentalOptimizerGainViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.Programs, this._FittingFrameWorkAPI.Features, this._EventAggregator);
                    break;
                case FITTER_INFORMATION:
                    viewModelForStringID = new FittingInfoViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties);
                    break;
                case HEARING_INSTRUMENT_CARE_AND_CLEANING:
                    viewModelForStringID = new HearingInstrumentCareViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties);
                    break;
                case INSTRUMENTS:
                    viewModelForStringID = new InstrumentViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.PhysicalPropertiesHandler, this._EventAggregator, this._ConnectionHandler, this._CrosBiCrosHandler!, this._ConfigMan, this._ComponentFactory, this._PresentationFactory, this._BindableFactory);
                    break;
                case NOISE_TRACKER_II:
                    viewModelForStringID = new NoiseTrackerIIViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.Programs, this._FittingFrameWorkAPI.Features, this._EventAggregator);
                    break;
                case NEXT_APPOINTMENT:
                    viewModelForStringID = new CyveZo.Fuse2.Summary.ViewModels.NextAppointmentViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case NOTES:
                    viewModelForStringID = new NotesViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case PATIENT_NOTES:
                    viewModelForStringID = new PatientNotesViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case PATIENT_INFORMATION:
                    viewModelForStringID = new PatientInfoViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._EventAggregator);
                    break;
                case PROGRAM_GUIDE:
                    viewModelForStringID = new ProgramGuideViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.Programs, this._FittingFrameWorkAPI.Satisfy, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.FittingRuleHandler, this._PreferenceService, this._ConfigMan, this._FittingFrameWorkAPI.Features, this._CrosBiCrosHandler??null);
                    break;
                case PROGRAMS:
                    viewModelForStringID = new ProgramsViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.Programs, this._FittingFrameWorkAPI.Satisfy, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.FittingRuleHandler, this._PreferenceService, this._ConfigMan, this._FittingFrameWorkAPI.Features, this._CrosBiCrosHandler??null);
                    break;
                case PROGRAMS_USAGE:
                    viewModelForStringID = new ProgramUsageViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.ADL, this._CrosBiCrosHandler??null);
                    break;
                case TRIAL_PERIOD:
                    viewModelForStringID = new TrialPeriodViewModel(this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.LockUnlockHandler, this._PreferenceService, this._EventAggregator);
                    break;
                case WIRELESS_ACCESSORIES:
                    viewModelForStringID = new WirelessAccessoriesSummaryViewModel(this._StringService, this._FittingFrameWorkAPI.Accessories, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.Programs, this._FittingFrameWorkAPI.CrosBiCrosHandler, this._EventAggregator);
                    break;           
                case WIRELESS_ACCESSORIES_FEATURES:
                    viewModelForStringID = new WirelessAccessoriesVewModel(
                    this._StringService, this.CyveZoDialogService, this.SummaryReportType, earSide, this._FittingFrameWorkAPI.SessionProperties, this._FittingFrameWorkAPI.Programs, this._EventAggregator);
                    break;
                default:
                    viewModelForStringID = null;
                    break;
            }

            return viewModelForStringID;
        }

        /// <summary>
        /// Reports whether the selected layout arrangement has any visible section of the given
        /// sub-type. Both checks Clinician, then Patient only when Clinician has none; each check
        /// switches this instance to combined mode and sets ReportSubType, so the last sub-type
        /// checked stays set.
        /// </summary>
        public async Task<bool> HasReportData(SummaryReportSubType reportSubType)
        {
            if (reportSubType == SummaryReportSubType.Both)
            {
                return await HasReportData(SummaryReportSubType.Clinician) || await HasReportData(SummaryReportSubType.Patient);
            }
            SummaryReportType = SummaryReportType.CombinedReport;
            ReportSubType = reportSubType;

            if (!IsInitialized)
            {
                Initialize();
                InitializeCombinedReport(LAYOUT_SECTIONS);
                await InitializeAsync();
            }

            // For Patient, the query is
            // Layout_Sections/ReportArrangement[@IsSelected='true']/Visible/Section[@SectionType='Patient'];
            // a null report type element gives false.
            return _ReportTypeXElement
                       ?.XPathSelectElements(
                           $"{LAYOUT_SECTIONS}/ReportArrangement[@IsSelected='true']/Visible/Section[@SectionType='{reportSubType}']")
                       ?.Any() == true;
        }

        /// <summary>
        /// Compares the Default and the selected visible layouts of the named child by section ID
        /// and position, and each section text must parse as an integer or Convert.ToInt32 throws.
        /// For example, [1, 2] against [2, 1] has equal length but differs at position 0, so the
        /// result is false; two empty lists give true.
        /// </summary>
        public bool IsLayoutSameAsDefault(string sectionName)
        {
            bool same = false;
            var defaultLayoutSections = _ReportTypeXElement.XPathSelectElements(
                    $"{sectionName}/ReportArrangement[@ArrangementName='Default']/Visible/Section")?
                .Select(e => Convert.ToInt32(e.Value))?.ToList();

            var selectedLayoutSections = _ReportTypeXElement.XPathSelectElements(
                    $"{sectionName}/ReportArrangement[@IsSelected='true']/Visible/Section")?
                .Select(e => Convert.ToInt32(e.Value))?.ToList();

            int defaultSectionsCount = defaultLayoutSections?.Count ?? 0;
            int selectedSectionsCount = selectedLayoutSections?.Count ?? 0;
            bool isSameLength = defaultSectionsCount == selectedSectionsCount;

            //check default and selected sections
            return isSameLength && AreSectionsEqual(defaultLayoutSections, selectedLayoutSections);
        }

        /// <summary>
        /// True only when both the default and the non-default Settings elements carry PrintSection
        /// and their values differ as strings.
        /// </summary>
        public bool IsPrintSettingsChanged()
        {
            string defaultSectionType = this._ReportTypeXElement
                .XPathSelectElement($"{LAYOUT_SECTIONS}/{PRINT_SETTINGS_SECTION}/{SETTINGS}[@{IS_DEFAULT_ATTRIBUTE}='true']")?
                .Attribute(PRINT_SECTION_ATTRIBUTE)?.Value;

            string selectedSectionType = this._ReportTypeXElement
                .XPathSelectElement($"{LAYOUT_SECTIONS}/{PRINT_SETTINGS_SECTION}/{SETTINGS}[@{IS_DEFAULT_ATTRIBUTE}='false']")?
                .Attribute(PRINT_SECTION_ATTRIBUTE)?.Value;

            return defaultSectionType is not null && selectedSectionType is not null && defaultSectionType != selectedSectionType;
        }

        /// <summary>
        /// Compares by position over the length of the first list; the caller has already checked
        /// that the lengths match.
        /// </summary>
        private bool AreSectionsEqual(IList<int>? defaultSections, IList<int>? selectedSections)
        {
            if (defaultSections == null || selectedSections == null)
            {
                return false;
            }
            bool areEqual = true;

            for (int i = 0; i < defaultSections.Count; i++)
            {
                if (defaultSections.ElementAt(i) != selectedSections.ElementAt(i))
                {
                    areEqual = false;
                    break;
                }
            }
            return areEqual;
        }

        /// <summary>
        /// Moves each given section from its selection list into the layout and marks it selected;
        /// each remove and each add saves the document.
        /// </summary>
        public void AddLayoutSections(SectionType sectionType, IList<ReportSectionViewModel> newSections)
        {
            if (newSections != null)
            {
                // Clinician sections come from the clinician selection list and every other type
                // from the patient list.
                string sectionName = sectionType == SectionType.Clinician ? CLINICIAN_SELECTION_SECTIONS : PATIENT_SELECTION_SECTIONS;
                foreach (ReportSectionViewModel section in newSections)
                {
                    //remove selections sections
                    this.RemoveReportSection(sectionName, section);

                    //set IsSelected Value
                    section.IsSelected = true;
                    this.AddReportSection(LAYOUT_SECTIONS, section);
                }
            }
        }

        /// <summary>
        /// Removes every Section of the same SectionType and text from the selected arrangement of
        /// the named child, then saves. The gain-only ID is mapped back first because the XML
        /// stores the base gain ID.
        /// </summary>
        private void RemoveReportSection(string sectionName, ReportSectionViewModel section)
        {
            if (section.SectionNameStringID == ENVIRONMENTAL_OPTIMIZER_GAIN_ONLY)
            {
                section.SectionNameStringID = ENVIRONMENTAL_OPTIMIZER_GAIN;
            }
            XElement selectedReportArrangementVisibleElements =
                this._ReportTypeXElement.XPathSelectElement($"{sectionName}/ReportArrangement[@IsSelected='true']/Visible");

            if (selectedReportArrangementVisibleElements != null)
            {
                var selectedSections = selectedReportArrangementVisibleElements.XPathSelectElements($"./Section[@SectionType='{section.SectionType}']")
                    ?.Where(x => x.Value == section.SectionNameStringID);
                
                selectedSections?.Remove();
            }
            this._ReportInfoRootXElement.Save(this._SummaryArrangementsPathAndNameUser);
        }

        /// <summary>
        /// Inserts the section after the last Section of the same SectionType, keeping types
        /// grouped, or appends it when that type has none. A section whose ID is already present
        /// for its type is not added a second time, and the document is saved either way.
        /// </summary>
        private void AddReportSection(string sectionName, ReportSectionViewModel section)
        {
            //add visible element of report section
            XElement selectedReportArrangementVisibleElements =
                this._ReportTypeXElement.XPathSelectElement($"{sectionName}/ReportArrangement[@IsSelected='true']/Visible");
            if (selectedReportArrangementVisibleElements != null)
            {
                // Building the element first also maps the gain-only ID back, so the duplicate
                // check below compares against the stored form.
                var selectedSectionToAdd = CreateXElementFromReportSectionViewModel(section);
                var collectionOfSelectedReport = selectedReportArrangementVisibleElements.XPathSelectElements($"./Section[@SectionType='{section.SectionType}']")
                    ?.ToList();

                if (collectionOfSelectedReport is not null)
                {
                    if (collectionOfSelectedReport?.Count > 0)
                    {
                        // do not update same element twice
                        bool notExists = !collectionOfSelectedReport.Any(x => x.Value == section.SectionNameStringID);
                        if (notExists)
                        {
                            collectionOfSelectedReport?.Last().AddAfterSelf(selectedSectionToAdd);
                        }
                    }
                    else
                    {
                        selectedReportArrangementVisibleElements.Add(selectedSectionToAdd);
                    }
                    
                }
            }
            this._ReportInfoRootXElement.Save(this._SummaryArrangementsPathAndNameUser);
        }

        /// <summary>
        /// For every child of the named report element, or of the combined report when the name is
        /// empty, replaces the selected arrangement's Visible element with the Default
        /// arrangement's. Because the Default element already has a parent, LINQ to XML inserts a
        /// copy and Default stays intact. Listeners then refresh layout and selections for both
        /// section types.
        /// </summary>
        public void RestoreDefaultSection(string sectionName)
        {
            string restroreSectionName = sectionName;
            if (string.IsNullOrEmpty(restroreSectionName))
            {
                restroreSectionName = COMBINED_REPORT;
            }
            List<XElement> sectionElements = this._ReportInfoRootXElement.XPathSelectElements($"{restroreSectionName}/child::*").ToList();
            foreach (XElement sectionElement in sectionElements)
            {
                XElement defaultArrangementVisibleElements =
                    sectionElement.XPathSelectElement("./ReportArrangement[@ArrangementName='Default']/Visible");
                sectionElement.XPathSelectElement("./ReportArrangement[@IsSelected='true']/Visible").ReplaceWith(defaultArrangementVisibleElements);
            }
            this._ReportInfoRootXElement.Save(this._SummaryArrangementsPathAndNameUser);
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, SectionType.Both));
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshSelections, SectionType.Both));
        }

        /// <summary>
        /// Copies the default PrintSection into the non-default settings, saves, and broadcasts the
        /// restored settings.
        /// </summary>
        public void RestorePrintSettings()
        {
            ReportPrintSettings settings = GetPrintSettings(true);
            SetPrintSettings(settings);
            this._EventAggregator?.GetEvent<CombinedReportSettingsEvent>()?.Publish(settings);
        }

        /// <summary>
        /// Reads PrintSection from the default or the non-default Settings element of the layout
        /// print settings. It returns the object constructed with SummaryReportSubType.Both when
        /// the value is absent or unparsable; an absent Settings element throws inside the try, is
        /// logged, and gives the same result.
        /// </summary>
        public ReportPrintSettings GetPrintSettings(bool isDefault = false)
        {
            ReportPrintSettings settings = new ReportPrintSettings(SummaryReportSubType.Both);

            try
            {
                if (this._ReportTypeXElement == null)
                {
                    LoadReportInfoForReportType();
                }

                XElement printSettingElement = this._ReportTypeXElement?
                    .XPathSelectElement($"{LAYOUT_SECTIONS}/{PRINT_SETTINGS_SECTION}/{SETTINGS}[@{IS_DEFAULT_ATTRIBUTE}='{isDefault.ToString().ToLower()}']");
                
                if (printSettingElement.Attribute(PRINT_SECTION_ATTRIBUTE) != null)
                {
                    if (Enum.TryParse(
                            printSettingElement.Attribute(PRINT_SECTION_ATTRIBUTE).Value,
                            out SummaryReportSubType printSection))
                    {
                        settings.PrintSection = printSection;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
            return settings;
        }

        /// <summary>
        /// Writes PrintSection into the non-default Settings element and saves, but only when that
        /// attribute already exists.
        /// </summary>
        public void SetPrintSettings(ReportPrintSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            XElement printSettingElement = this
                                               ._ReportTypeXElement?.XPathSelectElement(
                                                   "Layout_Sections/PrintSettings/Settings[@IsDefault='false']") ??
                                           null;

            if (printSettingElement.Attribute(PRINT_SECTION_ATTRIBUTE) != null)
            {
                printSettingElement?.SetAttributeValue(PRINT_SECTION_ATTRIBUTE, settings.PrintSection);
                this._ReportInfoRootXElement.Save(this._SummaryArrangementsPathAndNameUser);
            }
        }


        #endregion Member Functions

        #region Print Command

        /// <summary>
        /// Animates the scroll viewer from the top to its full scrollable height and returns a task
        /// that the animation's Completed event finishes. With no Duration set, the WPF default
        /// animation length applies.
        /// </summary>
        private Task AnimateScrollAsync(ScrollViewer scrollViewer)
        {
            var tcs = new TaskCompletionSource<bool>();
            {
                var scrollAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = scrollViewer.ScrollableHeight,
                };

                EventHandler? onComplete = null;
                onComplete = (sender, e) =>
                {
                    // Remove the event handler to prevent memory leaks
                    scrollAnimation.Completed -= onComplete;
                    // Set the result of the task to true to indicate completion
                    tcs.SetResult(true);
                };

                // Subscribe to the Completed event
                scrollAnimation.Completed += onComplete;

                // Start the animation
                scrollViewer.BeginAnimation(ScrollViewerVerticalOffsetWritable.VerticalOffsetProperty, scrollAnimation);
            }

            // Return the task that represents the completion of the animation
            return tcs.Task;
        }
        /// <summary>
        /// Prints the on-screen sections: it scrolls the viewer through its full height, restores
        /// the original offset, asks for a printer, then lays scaled section snapshots onto pages
        /// sized to the printable area. IsPrinting is set for the whole run.
        /// </summary>
        private async void PrintCmdEx(object itemsControlToPrintParam)
        {
            IsPrinting = true;
            ItemsControl itemsControlToPrint = itemsControlToPrintParam as ItemsControl;

            // make all scrollviewers scroll to bottom for printing first //

            ScrollViewer printScrollViewer = VisualTreeHelpers.FindAncestor<ScrollViewer>(itemsControlToPrint);

            // The viewer's offset is saved before the scroll animation and restored afterwards, so
            // the screen returns to where the user left it.
            double currentScrollPosition = printScrollViewer.VerticalOffset;
            await this.AnimateScrollAsync(printScrollViewer);
            printScrollViewer.ScrollToVerticalOffset(currentScrollPosition);

            // Set up the print dialog
            PrintDialog printDialog = new PrintDialog();
            // Nothing is printed when the dialog is cancelled, but IsPrinting is still reset
            // below.
            bool? printResult = printDialog.ShowDialog();

            if (printResult == true)
            {
                // Set the size of the printable area based on the printer's dimensions
                Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

                // Create a document to hold the pages to be printed
                FixedDocument printDocument = new FixedDocument();
                printDocument.DocumentPaginator.PageSize = pageSize;

                StackPanel stackPanelPrintContainer = this.CreateNewPrintStackPanel(pageSize);

                this.PrintItemsControl(itemsControlToPrint, pageSize, ref stackPanelPrintContainer, printDocument);

                // Inside PrintItemsControl only full pages are attached, so the last panel is
                // still unparented and is added here. With no items, an empty page is still
                // produced.
                if (stackPanelPrintContainer.Parent == null)
                {
                    this.AddDocumentPage(printDocument, stackPanelPrintContainer, pageSize);
                }

                // Send the FixedDocument to the printer
                printDialog.PrintDocument(printDocument.DocumentPaginator, "test");
            }
            IsPrinting = false;
        }

        /// <summary>
        /// Walks the item containers in order, snapshots each one as a scaled rectangle, and starts
        /// a new page when the next snapshot would overflow. The panel is passed by ref because a
        /// page break replaces it with a new one.
        /// </summary>
        private void PrintItemsControl(ItemsControl itemsControlToPrints, Size pageSize,
            ref StackPanel stackPanelPrintContainer, FixedDocument printDocument)
        {
            int itemCount = itemsControlToPrints.ItemContainerGenerator.Items.Count;

            // Go through all ItemsControl sections that want to be printed
            for (int i = 0; i < itemCount; i++)
            {
                FrameworkElement itemsControlItemsI = itemsControlToPrints.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;

                // This is true for everything except ReportSectionViewModel items holding
                // ProgramsViewModel content. Those are not snapshotted whole: their inner
                // ItemsControl is walked recursively so individual programs can fall on different
                // pages.
                if (!(itemsControlItemsI.DataContext is ReportSectionViewModel) ||
                    !(((ReportSectionViewModel)itemsControlItemsI.DataContext).SectionContent is ProgramsViewModel))
                {

                    Rectangle sectionRectangle = this.ConvertControlToPaintedRectangle(itemsControlItemsI, pageSize);

                    // Overflow is judged against the running total of the images already added to
                    // the panel.
                    double proposedHeight = stackPanelPrintContainer.Children.OfType<Image>().Sum(image => image.Height) + sectionRectangle.Height;

                    // The stacked image heights plus both vertical margins are compared with the
                    // page height. For example, page height 1056 with images summing 700 and a
                    // 300-high section gives 1060, so a new page starts, while a 250-high section
                    // gives 1010 and stays.
                    if (proposedHeight + (VERTICAL_PRINT_MARGIN * 2) > pageSize.Height)
                    {
                        this.AddDocumentPage(printDocument, stackPanelPrintContainer, pageSize);
                        stackPanelPrintContainer = this.CreateNewPrintStackPanel(pageSize);
                    }

                    this.AddPrintItemToStackPanel(sectionRectangle, stackPanelPrintContainer, pageSize);
                }
                else
                {
                    ItemsControl programsItemsControl = this.GetProgramsItemsControl(itemsControlItemsI);

                    this.PrintItemsControl(programsItemsControl, pageSize, ref stackPanelPrintContainer, printDocument);
                }
            }
        }

        /// <summary>
        /// Creates an empty page panel with the print margins and lays it out at page size; the
        /// overflow check in PrintItemsControl accounts for the vertical margins by adding twice
        /// VERTICAL_PRINT_MARGIN.
        /// </summary>
        private StackPanel CreateNewPrintStackPanel(Size pageSize)
        {
            // Create a StackPanel to hold the printed sections
            var stackPanelPrintContainer = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN, HORIZONTAL_PRINT_MARGIN, VERTICAL_PRINT_MARGIN)
            };

            stackPanelPrintContainer.Measure(new Size(pageSize.Width, pageSize.Height));
            stackPanelPrintContainer.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            return stackPanelPrintContainer;
        }

        /// <summary>
        /// Scales the control uniformly to fit inside the page less margins on both axes and paints
        /// it into a rectangle through a VisualBrush. The smaller factor is taken so neither
        /// dimension overflows: for page 816 by 1056 and control 1000 by 400, the width factor is
        /// 756/1000 = 0.756 and the height factor is 996/400 = 2.49, giving a 756 by 302.4
        /// rectangle.
        /// </summary>
        private Rectangle ConvertControlToPaintedRectangle(FrameworkElement controlToConvert, Size pageSize)
        {
            // Compute the scale for the control to print
            double scaleFactorWidth = (pageSize.Width - (VERTICAL_PRINT_MARGIN * 2)) / controlToConvert.ActualWidth;
            double scaleFactorHeight = (pageSize.Height - (VERTICAL_PRINT_MARGIN * 2)) / controlToConvert.ActualHeight;
            // scaleFactorWidth is reused to hold the smaller of the two factors, which then scales
            // both dimensions.
            scaleFactorWidth = (scaleFactorHeight > scaleFactorWidth) ? scaleFactorWidth : scaleFactorHeight;

            Rectangle paintRectangle = new Rectangle();
            paintRectangle.Width = controlToConvert.ActualWidth * scaleFactorWidth;
            paintRectangle.Height = controlToConvert.ActualHeight * scaleFactorWidth;
            paintRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            paintRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            var sectionBrush = new VisualBrush(controlToConvert)
            {
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                Stretch = Stretch.Uniform
            };
            paintRectangle.Fill = sectionBrush;
            paintRectangle.Measure(new Size(pageSize.Width, pageSize.Height));
            paintRectangle.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            paintRectangle.UpdateLayout();

            return paintRectangle;
        }

        /// <summary>
        /// Rasterizes the painted rectangle with ImageLib and adds it as an Image sized to the
        /// rectangle's laid-out size; when no bitmap is produced, the section is left off the page.
        /// </summary>
        private void AddPrintItemToStackPanel(Rectangle rectangleToBePrinted, StackPanel stackPanelPrintContainer, Size pageSize)
        {
            BitmapSource sectionAsImage =
                ImageLib.ToBitmapSource(rectangleToBePrinted, 192U);
            if (sectionAsImage != null)
            {
                Image image =
                    new Image
                    {
                        Source = sectionAsImage,
                        Width = rectangleToBePrinted.ActualWidth,
                        Height = rectangleToBePrinted.ActualHeight
                    };
                stackPanelPrintContainer.Children.Add(image);
            }
        }

        /// <summary>
        /// Wraps a filled panel in a FixedPage of page size, lays it out, and appends it through a
        /// PageContent. After this the panel has a parent, which PrintCmdEx checks to tell whether
        /// the last panel was already paged.
        /// </summary>
        private void AddDocumentPage(FixedDocument document, StackPanel stackPanelPrintContainer, Size pageSize)
        {
            // Add the StackPanel to a scrollable page with the specified dimensions
            FixedPage printPage = new FixedPage();
            printPage.Width = pageSize.Width;
            printPage.Height = pageSize.Height;

            printPage.Children.Add(stackPanelPrintContainer);
            printPage.Measure(pageSize);
            printPage.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            printPage.UpdateLayout();

            PageContent pageContent = new PageContent();
            ((IAddChild)pageContent).AddChild(printPage);

            // Add the page to the document
            document.Pages.Add(pageContent);
        }

        private void ArrangeDisplayForPrinting(ItemsControl itemsControlToPrint, Size pageSize)
        {
            itemsControlToPrint.Visibility = Visibility.Hidden;
            itemsControlToPrint.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            itemsControlToPrint.Measure(new Size(pageSize.Width, pageSize.Height));
            itemsControlToPrint.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            itemsControlToPrint.UpdateLayout();
        }

        private void RestoreDisplayFromPrinting(ItemsControl itemsControlToPrint, Size pageSize)
        {
            itemsControlToPrint.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            itemsControlToPrint.Measure(new Size(pageSize.Width, pageSize.Height));
            itemsControlToPrint.Arrange(new Rect(new Size(pageSize.Width, pageSize.Height)));
            itemsControlToPrint.UpdateLayout();
            itemsControlToPrint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Looks under the first visual child of an item container for the nested ItemsControl that
        /// lists programs; a null container gives null.
        /// </summary>
        private ItemsControl GetProgramsItemsControl(FrameworkElement itemsControlItemI)
        {
            ItemsControl programsItemsControlI = null;

            if (itemsControlItemI != null)
            {
                DependencyObject stackPanelI = VisualTreeHelper.GetChild(itemsControlItemI, 0);
                programsItemsControlI = VisualTreeHelpers.FindChild<ItemsControl>(stackPanelI);
            }

            return programsItemsControlI;
        }

        /// <summary>
        /// Builds the date block of a printed page. The left margin, page width minus both
        /// horizontal margins minus the panel width, pushes it toward the right edge: 816 - 60 -
        /// 150 = 606. The session date appears only when the host data timestamp exists and is
        /// nonzero after ToUInt32, and the print date is always added.
        /// </summary>
        public StackPanel GetDateTimePanel(Size size)
        {

            StackPanel dateTimePanel = new StackPanel();
            dateTimePanel.Orientation = System.Windows.Controls.Orientation.Vertical;
            dateTimePanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            dateTimePanel.Margin = new Thickness(size.Width - (HORIZONTAL_PRINT_MARGIN * 2) - DATETIME_PANEL_WIDTH, 15, 0 , 15 );
            DateTimeOffset? dateTimeOffset = this._FittingFrameWorkAPI.HostHandler.TimestampHostData;
            if (dateTimeOffset != null && dateTimeOffset.HasValue && dateTimeOffset.Value.ToUInt32() != 0)
            {
                dateTimePanel.Children.Add(CreateDateTimeText(RunTimeStringIDs.SESSION_DATE, dateTimeOffset.Value.Date));
            }
            
            dateTimePanel.Children.Add(CreateDateTimeText(RunTimeStringIDs.PRINT_DATE, DateTime.Now));
            return dateTimePanel;
            
        }

        /// <summary>
        /// A horizontal row made of a localized label and the date in the current culture's short
        /// date format.
        /// </summary>
        private StackPanel CreateDateTimeText(string stringId, DateTime dateTime)
        {
            StackPanel resultStackPanel = new StackPanel();
            resultStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            resultStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            
            TextBlock labelTextBlock = new TextBlock();
            labelTextBlock.Text = this.GetString(stringId)?.StringValue;

            TextBlock textTextBlock = new TextBlock();
            textTextBlock.Text = dateTime.ToShortDateString();
            textTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            textTextBlock.Margin = new Thickness(5, 0, 0, 0);

            resultStackPanel.Children.Add(labelTextBlock);
            resultStackPanel.Children.Add(textTextBlock);

            return resultStackPanel;
        }
        #endregion Print Command

        #region Event Handler

        /// <summary>
        /// Product clear, firmware change and dome update reload the arrangement synchronously,
        /// without the async section setup that the connection handlers also run.
        /// </summary>
        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            InitializeReportArrangement();
        }

        private void OnMajorFirmwareVersionChanged()
        {
            this.InitializeReportArrangement();
        }

        private void OnDomeUpdatedEvent(EventArgs args)
        {
            InitializeReportArrangement();
        }

        /// <summary>
        /// Sends each combined report editing request to the matching layout helper according to
        /// its action type.
        /// </summary>
        private void OnSummaryReportSectionEvent(CombinedReportSectionEventData data)
        {
            switch (data.ActionType)
            {
                case CombinedReportActionType.AddLayoutSection:
                    AddLayoutReportSection(data.Section);
                    break;
                case CombinedReportActionType.RemoveLayoutSection:
                    RemoveLayoutReportSection(data.Section);
                    break;
                case CombinedReportActionType.MoveLayoutSection:
                    MoveReportSections(data.SectionType, data.NewSectionList);
                    break;
                case CombinedReportActionType.UnselectAll:
                    ClearAllLayoutSections(data.SectionType);
                    break;
                case CombinedReportActionType.SelectAll:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves every layout section of the given type back to its selection list.
        /// GetReportSection builds these view models just for this, so they are disposed after use;
        /// each move publishes its own refresh events, followed by one more selections refresh.
        /// </summary>
        private void ClearAllLayoutSections(SectionType sectionType)
        {
            List<ReportSectionViewModel> sections = GetReportSection(LAYOUT_SECTIONS)
                .Where(x => x.SectionType == sectionType).ToList();
            if (sections != null)
            {
                foreach (ReportSectionViewModel section in sections)
                {
                    RemoveLayoutReportSection(section);
                    section.Dispose();
                }
                _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshSelections, sectionType));
            }
        }

        /// <summary>
        /// Adds the section to the layout before removing it from its clinician or patient
        /// selection list, so no saved state lacks it in both places. It then saves again and tells
        /// listeners to refresh selections and layout for that section type.
        /// </summary>
        private void AddLayoutReportSection(ReportSectionViewModel section)
        {
            //add to layout section
            this.AddReportSection(LAYOUT_SECTIONS, section);
            
            //remove from selection sections
            var selSectionName = (section.SectionType == SectionType.Clinician) ? CLINICIAN_SELECTION_SECTIONS : PATIENT_SELECTION_SECTIONS;
            
            this.RemoveReportSection(selSectionName, section);
            _ReportInfoRootXElement.Save(_SummaryArrangementsPathAndNameUser);
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshSelections, section.SectionType));
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, section.SectionType));
        }

        /// <summary>
        /// Clearing IsSelected first means the Section written into the selection list records
        /// IsSelected False; this is the reverse of AddLayoutReportSection.
        /// </summary>
        private void RemoveLayoutReportSection(ReportSectionViewModel reportSection)
        {
            //remove from layout section
            reportSection.IsSelected = false; //set to false for Combined Report
            this.RemoveReportSection(LAYOUT_SECTIONS, reportSection);

            //add to selection sections
            var selSectionName = (reportSection.SectionType == SectionType.Clinician) ? CLINICIAN_SELECTION_SECTIONS : PATIENT_SELECTION_SECTIONS;
            this.AddReportSection(selSectionName, reportSection);
            _ReportInfoRootXElement.Save(_SummaryArrangementsPathAndNameUser);
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshSelections, reportSection.SectionType));
            _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, reportSection.SectionType));
        }

        private void MoveReportSections(SectionType sectionType, IList<ReportSectionViewModel> newSectionList)
        {
            XElement selectedReportArrangementVisibleElements =
                this._ReportTypeXElement.XPathSelectElement($"{LAYOUT_SECTIONS}/ReportArrangement[@IsSelected='true']/Visible");

            // A null result, from an absent Visible element, skips the whole move; an empty match
            // still proceeds and adds the new list.
            var selectedSections = selectedReportArrangementVisibleElements?
                .XPathSelectElements($"./Section[@SectionType='{sectionType}']")?.ToList();
            if (selectedSections != null)
            {
                //remove old sections
                selectedReportArrangementVisibleElements?
                    .XPathSelectElements($"./Section[@SectionType='{sectionType}']")?.Remove();

                // The new order is appended after the sections of other types, and the stable sort
                // below regroups them. For example, Patient sections A, B reordered to B, A with a
                // Clinician section C gives C, B, A, because Clinician sorts before Patient as
                // text.
                foreach (ReportSectionViewModel section in newSectionList)
                {
                    var sectionXml = CreateXElementFromReportSectionViewModel(section);
                    selectedReportArrangementVisibleElements.Add(sectionXml);
                }

                // sort the newly added sections
                var sortedElements =
                    selectedReportArrangementVisibleElements.Elements(SECTION_STRING)
                    .OrderBy(section => section.Attribute(SECTION_TYPE_ATTRIBUTE).Value)
                        ?.ToArray();

                // add sections to UI
                selectedReportArrangementVisibleElements.Elements().Remove();
                // The sorted array was built before the removal, so adding it back restores the
                // same elements in sorted order.
                selectedReportArrangementVisibleElements.Add(sortedElements);
                this._ReportInfoRootXElement.Save(this._SummaryArrangementsPathAndNameUser);
                _EventAggregator?.GetEvent<CombinedReportRefreshEvent>().Publish(new CombinedReportRefreshEventData(CombinedReportActionType.RefreshLayout, sectionType));
            }
        }
        #endregion Event Handler
        
        #region Connection Events
        /// <summary>
        /// Connection, instrument read, activation, host load and initial fit each reload the
        /// arrangement and then run async setup of the rebuilt sections. The non-async handlers
        /// pass the task to the Await extension instead of awaiting it.
        /// </summary>
        private void OnConnectionEstablishedAsync(EarSide obj)
        {
            this.InitializeReportArrangement();
            InitializeReportSectionsAsync().Await();
        }

        private async void OnInstrumentReadCompletedAsync(EventArgs obj)
        {
            this.InitializeReportArrangement();
            await InitializeReportSectionsAsync();
        }
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            InitializeReportArrangement();
            InitializeReportSectionsAsync().Await();
        }

        private async void OnHostLoadCompletedAsync(EventArgs obj)
        {
            this.InitializeReportArrangement();
            await InitializeReportSectionsAsync();
        }
        private void OnInitialFitCompletedAsync(EventArgs<EarSide> obj)
        {
            InitializeReportArrangement();
            InitializeReportSectionsAsync().Await();
        }

        #endregion Connection Events

        #region Report Section EventHandler

        /// <summary>
        /// Any add, remove, move or reset of the viewed list writes both lists to the per-user
        /// file, so every command that edits ViewedReportSections persists at once.
        /// </summary>
        private void ReportSections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.ViewedReportSections != null)
            {
                this.SaveSelectedReportArrangementToPath(this._SummaryArrangementsPathAndNameUser);
            }
        }

        /// <summary>
        /// Adding to the hidden list first matters: the Remove below triggers the save, and by then
        /// the section is already in the Hidden list being written.
        /// </summary>
        private void RemoveSectionCmdEx(ReportSectionViewModel sectionToRemove)
        {
            this.RemovedReportSections.Add(sectionToRemove);
            this.ViewedReportSections.Remove(sectionToRemove);
        }

        /// <summary>
        /// Enabled only when there is a target section and at least one hidden section to bring
        /// back.
        /// </summary>
        private bool CanSelectSectionsToAddCmd(Object sectionToInsertUnderArg)
        {
            return (sectionToInsertUnderArg != null) && RemovedReportSectionsCount > 0;
        }

        /// <summary>
        /// Records the index of the section to insert under, -1 when it is not in the viewed list,
        /// which later makes inserts go to the top. It then opens the add dialog with this view
        /// model in its context.
        /// </summary>
        private Task SelectSectionsToAddCmdEx(Object sectionToInsertUnderArg)
        {
            ReportSectionViewModel sectionToAddUnder = sectionToInsertUnderArg as ReportSectionViewModel;
            this.IndexToAddReportSectionUnder = this.ViewedReportSections.IndexOf(sectionToAddUnder);
            var dialogContext = new List<object>() { this };

            var parameters = new DialogParameters
            {
                { "Title",GetString(RunTimeStringIDs.SELECT_ITEMS_TO_ADD) },
                { "DialogContext", dialogContext }
            };

            return this.CyveZoDialogService?.ShowDialogAsync("AddSummarySectionsView", parameters,
                true) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Moves the hidden sections marked IsSelected into the viewed list just below
        /// IndexToAddReportSectionUnder. Inserting in reverse at the same index keeps their
        /// original order: A, B, C under index 2 go in as C, then B, then A at position 3, ending
        /// as A, B, C. Each insert triggers a save.
        /// </summary>
        public void AddSelectedSectionsToReport()
        {
            this.RemovedReportSections.Where(section => section.IsSelected).Reverse().ToList().ForEach(selectedSection =>
                {
                    this.RemovedReportSections.Remove(selectedSection);
                    this.ViewedReportSections.Insert(this.IndexToAddReportSectionUnder + 1, selectedSection);
                }
                );
        }

        /// <summary>
        /// The default arrangement is loaded with the save handler detached, so an explicit save
        /// follows once the sections are set up; the selected arrangement element then holds the
        /// default sections.
        /// </summary>
        private async Task RestoreSectionsToDefaultCmdEx()
        {
            this.LoadReportSectionsFromXElement(this._DefaultReportArrangementXElement);
            await InitializeReportSectionsAsync();
            this.SaveSelectedReportArrangementToPath(this._SummaryArrangementsPathAndNameUser);
        }
        #endregion Report Section EventHandler

        #region Navigation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
         
        }

        /// <summary>
        /// This method is called to determine if the view listens to the navigation between views - we always want to listen
        /// </summary>
        /// <param name="navigationContext">Context object</param>
        /// <returns>Always returns true to listen to prism region navigation</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        #endregion
    }
}
