/*
 * Drives the combined report's section picker. A segmented control with two items switches the
 * list region between the clinician and patient views, and a navigation event can make the same
 * switch from elsewhere. Both paths end in OnSectionListSelected, which records the current
 * section type and navigates the region. Initialize builds Sections and then subscribes to the
 * event, so the handler never runs before the items exist. Dispose removes the subscription. A
 * preview command, created in the constructor, shows the chosen section's name in a message box.
 */
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class CombinedReportSectionViewModel : SectionContentListViewModel
    {

        /// <summary>
        /// These IDs are registered with the string service in Initialize through AddStrings. In
        /// this class only FOR_CLINICIANS and FOR_PATIENTS are read back, as the labels of the two
        /// segmented items.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ACCEPTANCE_MANAGER = "2967";
            public const string ACCESSORIES = "3758";
            public const string AUDIOGRAM = "2148";
            public const string DEVICE_CONTROL = "9260";
            public const string EAR_TO_EAR = "9016";
            public const string FITTING_SESSION_INFORMATION = "3034";
            public const string FOR_CLINICIANS = "11067";
            public const string FOR_PATIENTS = "11068";
            public const string NEXT_APPOINTMENT = "Next Appointment";
            public const string NOISE_TRACKER = "5444";
            public const string PATIENT_INFORMATION = "3038";
            public const string PROGRAM_INFORMATION = "Program Information";
            public const string REPORTS = "11073";
            public const string SELECT_ALL = "9114";
            public const string SESSION_NOTES = "3273";
            public const string USE_TIME_PER_PROGRAM = "1874";
            public const string WIRELESS_ACCESSORIES = "6634";
        }


        private readonly IRegionManager _RegionManager;

        private readonly IEventAggregator _EventAggregator;

        private readonly ISummaryReportService _SummaryReportService;

        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// Holds the clinician and patient items. It stays null until Initialize calls
        /// InitializeToggle.
        /// </summary>
        private IObjectSegmentedControlViewModel _Sections;

        /// <summary>
        /// Set only by OnSectionListSelected. OnSectionNavigationRequest compares against it, so a
        /// request for the section already shown does nothing.
        /// </summary>
        private SectionType _CurrentSectionType;

        public CombinedReportSectionViewModel(   IStringServiceManager stringService,
                                                 ICyveZoDialogService cyvezoDialogService, 
                                                 IRegionManager regionManager, 
                                                 IEventAggregator eventAggregator,
                                                 ISummaryReportService summaryReportService,
                                                 IControlsExtendedFactory controlsExtendedFactory ) 
                                                 : base(stringService, cyvezoDialogService, SummaryReportType.CombinedReport, EarSide.Both)
        {
            _RegionManager = regionManager;

            _EventAggregator = eventAggregator;

            _SummaryReportService = summaryReportService;

            _ControlsExtendedFactory = controlsExtendedFactory;

            // The command is built here rather than in Initialize, so it exists as soon as a view
            // binds to it.
            PreviewSectionCommand = new DelegateCommand<CombinedReportSectionModel>(OnPreviewSectionExecute);
        }

        public override void Initialize()
        {
            base.Initialize();

            // The IDs are registered before InitializeToggle calls GetString for the item labels.
            AddStrings(typeof(RunTimeStringIDs));

            InitializeToggle();

            // The subscription comes last because the handler searches Sections.ItemsSource, which
            // InitializeToggle has just filled.
            _EventAggregator?.GetEvent<CombinedReportNavigationEvent>()?.Subscribe(OnSectionNavigationRequest);
        }


        public override void Dispose()
        {
            base.Dispose();

            // The same handler is removed, so later navigation events no longer reach this
            // disposed instance.
            _EventAggregator?.GetEvent<CombinedReportNavigationEvent>()?.Unsubscribe(OnSectionNavigationRequest);
        }

        public IObjectSegmentedControlViewModel Sections
        {
            get => _Sections;
            private set => SetProperty(ref _Sections, value);
        }

        public DelegateCommand<CombinedReportSectionModel> PreviewSectionCommand { get; private set; }

        private void OnPreviewSectionExecute(CombinedReportSectionModel parameter)
        {

            MessageBox.Show($"Previewing section {parameter.SectionName}");

        }
        private void InitializeToggle()
        {
            // Each call replaces the whole control, so calling Initialize again builds a fresh
            // pair of items.
            Sections = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            // The selection command is wired before any items are added.
            Sections.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<SectionType>>(OnSectionListSelected);

            var clinicianHeader = _ControlsExtendedFactory.CreateSegmentedItemViewModel<SectionType>();
            clinicianHeader.DisplayContent = GetString(RunTimeStringIDs.FOR_CLINICIANS);
            clinicianHeader.Content = SectionType.Clinician;
            // Only the clinician item is marked selected here. The patient item below keeps its
            // initial state.
            clinicianHeader.IsSelected = true;
            Sections.AddItem(clinicianHeader);

            var patientHeader = _ControlsExtendedFactory.CreateSegmentedItemViewModel<SectionType>();
            patientHeader.DisplayContent = GetString(RunTimeStringIDs.FOR_PATIENTS);
            patientHeader.Content = SectionType.Patient;
            Sections.AddItem(patientHeader);
        }

        private void OnSectionListSelected(ISegmentedItemViewModel<SectionType> section)
        {
            // A null item, or an item whose Content is null, maps to SectionType.None.
            _CurrentSectionType = section?.Content ?? SectionType.None;

            // Only Clinician leads to the clinician view. Every other value, including None from a
            // null item, navigates to the patient view.
            if (_CurrentSectionType == SectionType.Clinician)
            {
                _RegionManager.NavigateTo("CombinedReportClinicianView")
                              .In("CombinedReportListRegion");
            }
            else
            {
                _RegionManager.NavigateTo("CombinedReportPatientView")
                              .In("CombinedReportListRegion");
            }
        }

        private void OnSectionNavigationRequest(CombinedReportNavigationEventData data)
        {
            // For example, with Patient current and a request for Clinician, the clinician item is
            // found and marked selected, and then navigation runs. A request for Patient while
            // Patient is current is ignored.
            if (_CurrentSectionType != data.NavigationSectionType)
            {
                // The result is null when Sections is not built yet or no item carries the
                // requested type. The pattern check below then skips the request.
                var section = Sections?.ItemsSource?.FirstOrDefault(p => (p as ISegmentedItemViewModel<SectionType>)?.Content == data.NavigationSectionType);

                if (section is ISegmentedItemViewModel<SectionType> segmentedItem)
                {
                    // The item is marked selected so the control shows the new choice. The handler
                    // is then called directly, so the region navigates and _CurrentSectionType is
                    // updated.
                    segmentedItem.IsSelected = true;
                    OnSectionListSelected(segmentedItem);
                }
            }
        }
    }
}
