/*
 * Hosts the combined report screen. It owns the section and print child view models, prepares the
 * summary report service, and shows a snackbar when a report-generated status event arrives.
 * Initialize runs once behind IsInitialized: it sets the service's report type, initializes the
 * combined report, initializes both children, then subscribes to the status event. Dispose works
 * in reverse: it unsubscribes, disposes the children, then calls the base. Status events are
 * passed to the UI dispatcher, where ShowSnackbarItem builds a layout and assigns a new
 * MaterialSnackbarItem for the view to bind. The navigation callbacks accept every request and do
 * nothing on arrival or departure.
 */
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using Unity;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class CombinedReportViewModel : BaseViewModel, INavigationAware
    {

        /// <summary>
        /// REPORT_SUCCESSFULLY_GENERATED is resolved through GetString. REPORT_ERROR is shown as it
        /// stands, without any lookup.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string REPORT_SUCCESSFULLY_GENERATED = "11080";
            public const string REPORT_ERROR = "Error Generating Report";
        }

        private readonly IComponentFactory _ComponentFactory;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Every dependency and child field stays null when the parameterless constructor is used.
        /// </summary>
        private ISummaryReportService _SummaryReportService;
        private CombinedReportSectionViewModel _CombinedReportSection;
        private CombinedReportPrintViewModel _CombinedReportPrintSection;
        private MaterialSnackbarItem _MaterialSnackbarItem;

        public CombinedReportViewModel() : base(stringServiceManager: null, cyvezoDialogService: null)
        {

        }
        public CombinedReportViewModel(IStringServiceManager stringService, 
                                       ICyveZoDialogService cyvezoDialogService,
                                       ISummaryReportService summaryReportService,
                                       CombinedReportSectionViewModel reportSectionViewModel,
                                       CombinedReportPrintViewModel printSectionViewModel,
                                       IComponentFactory componentFactory,
                                       IEventAggregator eventAggregator ) : base(stringService, 
                                                                                 cyvezoDialogService)
        {
            // The children are assigned through their properties, so SetProperty raises change
            // notifications for bindings.
            CombinedReportSection = reportSectionViewModel;
            CombinedReportPrintSection  = printSectionViewModel;
            _SummaryReportService = summaryReportService;
            _EventAggregator = eventAggregator;
            _ComponentFactory = componentFactory;
        }

        public CombinedReportSectionViewModel CombinedReportSection
        {
            get => _CombinedReportSection; 
            set => SetProperty(ref _CombinedReportSection, value);
        }

        public CombinedReportPrintViewModel CombinedReportPrintSection
        {
            get => _CombinedReportPrintSection; 
            set => SetProperty(ref _CombinedReportPrintSection, value);
        }

        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get => _MaterialSnackbarItem;
            set => SetProperty(ref _MaterialSnackbarItem, value);
        }

        public override void Initialize() 
        {
            // The guard makes repeated calls do nothing, so the service and the children are set
            // up only once.
            if(IsInitialized == false)
            {
                base.Initialize();

                //Initialize service
                _SummaryReportService.SummaryReportType = SummaryReportType.CombinedReport;
                // The report type is assigned first, then the service initializes the combined
                // report before either child is initialized.
                _SummaryReportService.InitializeCombinedReport();

                // A null child is skipped. The section child's Initialize builds its segmented
                // control and subscribes to navigation events.
                CombinedReportSection?.Initialize();
                CombinedReportPrintSection?.Initialize();

                SubscribeToEvents();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            // Unsubscribing comes first, so no status event starts a snackbar while the children
            // are being disposed.
            UnsubscribeFromEvents();

            CombinedReportSection?.Dispose();
            CombinedReportPrintSection?.Dispose();

            base.Dispose();
        }

        private void SubscribeToEvents()
        {
            // With a null aggregator, as the parameterless constructor leaves it, there is no
            // subscription; UnsubscribeFromEvents skips likewise.
            if(_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CombinedReportGeneratedStatusEvent>().Subscribe(OnReportStatusChanged);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CombinedReportGeneratedStatusEvent>().Unsubscribe(OnReportStatusChanged);
            }
        }

        private void OnReportStatusChanged(CombinedReportGeneratedStatusEventData data)
        {
            // Prism calls this handler on the publisher's thread because no thread option was
            // given. BeginInvoke queues the snackbar work on the application's UI dispatcher and
            // returns without waiting.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => 
            {
                ShowSnackbarItem(data.Status);
            }));
        }

        private void ShowSnackbarItem(ReportStatus status)
        {
            // Without a component factory no snackbar is created and MaterialSnackbarItem is left
            // unchanged.
            if(_ComponentFactory == null)
                return;

            var layoutViewModel = _ComponentFactory.CreateLayoutViewModel();

            // Set content, thumbnail, and title
            layoutViewModel.Thumbnail.Content = (status == ReportStatus.SUCCESS)
                ? ProgressStates.Good
                : ProgressStates.Error;

            // The success title is converted to text with ToString. The error title is the
            // constant itself.
            layoutViewModel.Title.Text = (status == ReportStatus.SUCCESS)
                ? GetString(RunTimeStringIDs.REPORT_SUCCESSFULLY_GENERATED).ToString()
                : RunTimeStringIDs.REPORT_ERROR;

            var state = (status == ReportStatus.SUCCESS)
                ? ProgressStates.Good
                : ProgressStates.Error;

            // The user can dismiss the snackbar, and it also closes by itself; the state is the
            // tag it carries.
            MaterialSnackbarItem = new MaterialSnackbarItem(
                            snackbarItem: layoutViewModel,
                            snackbarType: SnackbarTypes.TimerAndCloseButton,
                            tag: state
                        );
        }

        /// <summary>
        /// Both navigation hooks are empty, so nothing is loaded or saved when the view is entered
        /// or left.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Returning true tells Prism's region navigation it may reuse this instance for every
        /// request to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
    }
}
