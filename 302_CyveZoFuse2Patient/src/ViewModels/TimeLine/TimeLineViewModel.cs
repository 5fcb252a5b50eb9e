/*
 * Shows a patient's timeline of cloud remote-service sessions, grouped by year and month, and
 * manages the remote fine-tuning and live-assist switches and the patient's consent status.
 * Initialize builds the commands, the filter actions and the event subscriptions, then checks
 * sign-in; InitializeAsync refreshes consent and then the items. A refresh runs UpdateControls,
 * which checks product support, internet access and both cloud statuses, and DisplayResponseState,
 * which clears the items and either picks a fallback template or takes the service's loaded items.
 * After DataSourceChanged, a tree view pulls year and month nodes from GetFilters and the rows for
 * a node from GetMatches. The sign-in flag and the two switches' IsChecked values are shared
 * state: they feed the consent calculation, the fallback choice and the control updates. Launching
 * a session goes through confirmation and progress dialogs, loads the fitting data into the
 * session and navigates to the fitting page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Controls.Extended.WPF;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    /// <summary>
    /// As an ITimeLineDataProvider, the class supplies the hierarchy nodes through GetFilters and
    /// the rows for a node through GetMatches. As a region-context receiver it takes the patient
    /// context, and as a navigation target it refreshes on each arrival.
    /// </summary>
    public sealed class TimeLineViewModel : BaseViewModel, ITimeLineDataProvider, IRegionContextAware<IPatientContext>, INavigationAware
    {
        /// <summary>
        /// Static, so a pending request id set by one navigation outlives this instance.
        /// OnNavigatedTo fills it only while it is empty. GetFilters clears it on the first call
        /// that produces at least one year node, whether or not the request is found; with no nodes
        /// it stays pending.
        /// </summary>
        private static string _RsrId;
        private readonly IStringServiceManager _StringManager;
        private readonly IRegionManager _RegionManager;
        private readonly ITimelineCloudServices _TimelineCloudServices;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IAuthenticationServices _AuthenticationServices;
        private readonly IConfigMan _ConfigMan;
        private readonly CyveZo.Fuse2.RemoteFineTuning.ICloudServices _CloudServices;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Maps each filter mode to a visibility pass over the items. ConsentStatus has no entry,
        /// so selecting it neither changes row visibility nor raises DataSourceChanged.
        /// </summary>
        private Dictionary<TimeLineFilterMode, Action> _FilterAction;
        /// <summary>
        /// Cached sign-in state. The Initialize callback and the sign-in and sign-out handlers set
        /// it, and UpdateControls clears it when either cloud reports AuthenticationRequired.
        /// DisplayResponseState forces SignInRequired while it is false.
        /// </summary>
        private bool _IsUserSignedIn;
        /// <summary>
        /// Reset at the start of every UpdateControls call and set only when the fine-tuning and
        /// firmware clouds both report Down. DisplayResponseState reads it to show
        /// CloudServicesDown instead of a sign-in prompt.
        /// </summary>
        private bool _IsCloudDisabled;
        private TimeLineFallBackTemplateMode _TimeLineFallBackMode;
        private ROSItemsCollection _FilteredROSItems;
        private TimeLineFilterMode _SelectedFilter;
        private bool _IsDataReady;
        private ObjectToggleSwitchItemViewModel _RemoteFineTuningToggleSwitch;
        private ObjectToggleSwitchItemViewModel _LiveAssistToggleSwitch;
        private bool _IsLiveAssistSupported;
        private LegalConsentState _PatientConsentStatus;
        private ObjectName _PatientConsentStatusString;
        private DateTime? _PatientConsentStatusDate;
        private IEnumerable<TimeLineFilterMode> _TimeLineFilterList;
        private IPatientContext _RegionContext;
        private bool _NoPatientCloudId;
        private ICommand _FilterChangedCommand;
        private DelegateCommand _TurnOnRemoteFineTuningCommand;
        private DelegateCommand _EnableRemoteFineTuningCommand;
        private DelegateCommand _LiveAssistCommand;
        private ICommand _LaunchSessionCommand;
        private ICommand _CloseSessionCommand;
        private ICommand _SendSessionCommand;
        private DelegateCommand _RefreshCommand;
        private ICommand _ActionsPopupOpenedCommand;
        private BasePromptViewModel _PromptViewModel;

        #region Setup and Cleanup

        /// <summary>
        /// Only stores the dependencies and opens the timeline cloud session. All UI state,
        /// commands and subscriptions are built later in Initialize.
        /// </summary>
        public TimeLineViewModel(
            IRegionManager regionManager,
            ICyveZoDialogService cyvezoDialogService,
            ITimelineCloudServices timelineCloudServices,
            IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
            IFittingAPIProgramsHandler programsHandler,
            ICyveZoLogger logger,
            IStringServiceManager stringService,
            IFittingAPIHostHandler hostHandler,
            IAuthenticationServices authenticationServices,
            IConfigMan configMan,
            CyveZo.Fuse2.RemoteFineTuning.ICloudServices cloudServices,
            IControlsExtendedFactory controlsExtendedFactory) : base(stringService, cyvezoDialogService)
        {
            _RegionManager = regionManager;
            _TimelineCloudServices = timelineCloudServices;
            // Opens the session that Dispose closes with ClearSession.
            _TimelineCloudServices?.InitializeSession();

            _EventAggregator = eventAggregator;
            _SessionHandler = sessionHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _ProgramsHandler = programsHandler;
            _Logger = logger;
            _HostHandler = hostHandler;
            _AuthenticationServices = authenticationServices;
            _ConfigMan = configMan;
            _CloudServices = cloudServices;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _StringManager = stringService;
        }

        /// <summary>
        /// The guard uses IsInitialized, which becomes true only inside the asynchronous sign-in
        /// callback at the end. Until that check returns, OnNavigatedTo skips its refresh.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));
                // The subscriptions go in before the switches and commands exist. The handlers
                // that may fire early null-check RemoteFineTuningToggleSwitch and the commands.
                SubscribeToEvents();

                TimeLineFilterList = CreateTimeLineFilters();
                FilterChangedCommand = new DelegateCommand(OnFilterChangedCommandExecuted);
                // Computed once here and true when there is no patient or the patient has no cloud
                // id. This class does not recompute it after RefreshPatientConsentAsync stores a
                // cloud id.
                NoPatientCloudId = string.IsNullOrEmpty(_SessionHandler.Patient?.PatientCloudId);

                EnableRemoteFineTuningCommand = new DelegateCommand(OnEnableRFTCommandExecuted);
                RemoteFineTuningToggleSwitch = new ObjectToggleSwitchItemViewModel(_ControlsExtendedFactory);
                // These starting values come from the service flag and the stored patient choice.
                // UpdateRemoteFineTuningToggleSwitchItem overwrites both once the cloud status is
                // known.
                RemoteFineTuningToggleSwitch.ToggleSwitch.IsEnabled = _SessionHandler.IsRftServiceEnabled();
                RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked = _SessionHandler.Patient?.AllowRemoteFineTuning ?? false;
                RemoteFineTuningToggleSwitch.Title = GetString(RunTimeStringIDs.RemoteService);
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.RemoteServiceInfo);
                // OnEnableRFTCommandExecuted reads IsChecked and takes the switch's current state
                // as the patient's choice.
                RemoteFineTuningToggleSwitch.ToggleSwitch.Command = EnableRemoteFineTuningCommand;
                RemoteFineTuningToggleSwitch.IsLoading = false;

                LiveAssistCommand = new DelegateCommand(OnLiveAssistCommandExecuted);
                LiveAssistToggleSwitch = new ObjectToggleSwitchItemViewModel(_ControlsExtendedFactory);
                // Checked only for a Connected status. The UpdateLiveAssist call in the sign-in
                // callback then sets enablement and the tooltip.
                LiveAssistToggleSwitch.ToggleSwitch.IsChecked = _SessionHandler?.TeleaudiologyStatus == TeleaudiologyStatus.Connected;
                LiveAssistToggleSwitch.Title = GetString(RunTimeStringIDs.LiveAssist);
                LiveAssistToggleSwitch.ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.LiveAssistInfo);
                LiveAssistToggleSwitch.ToggleSwitch.Command = LiveAssistCommand;
                LiveAssistToggleSwitch.IsLoading = false;


                // Each row command receives the clicked item as its parameter. Launch has no
                // CanExecute: LaunchSession decides for itself and falls back to navigating to the
                // fitting page.
                LaunchSessionCommand = new DelegateCommand<object>(p => LaunchSession(p).Await());
                CloseSessionCommand = new DelegateCommand<object>(p => OnCloseSessionCommandExecuted(p).Await(), CanExecuteCloseSession);
                SendSessionCommand = new DelegateCommand<object>(p => OnSendSessionCommandExecuted(p).Await(), CanExecuteSendSession);

                // Enabled only while the fine-tuning switch is enabled but unchecked, as
                // CanTurnOnCommand defines.
                TurnOnRemoteServicesCommand = new DelegateCommand(OnTurnOnCommandExecuted, CanTurnOnCommand);
                ActionsPopupOpenedCommand = new DelegateCommand(ActionsPopupOpened);

                // ObservesProperty re-queries CanRefreshItems when IsDataReady changes, so Refresh
                // is greyed out while a load is in progress.
                RefreshCommand = new DelegateCommand(() => OnRefreshCommandExecuted().Await(), CanRefreshItems)
                    .ObservesProperty(() => IsDataReady);

                // Each action hides or shows the inner session items through FilterSessions. The
                // last two filters select items by their concrete view-model type rather than by
                // an open or closed flag.
                _FilterAction = new Dictionary<TimeLineFilterMode, Action>
                {
                    {
                        TimeLineFilterMode.AllSessions, () =>
                        {
                            FilterSessions(ros => true);
                        }
                    },
                    {
                        TimeLineFilterMode.OpenSessions, () =>
                        {
                            FilterSessions(ros => ros.IsOpenSession);
                        }
                    },
                    {
                        TimeLineFilterMode.ClosedSessions, () =>
                        {
                            FilterSessions(ros => ros.IsClosedSession);
                        }
                    },
                    {
                        TimeLineFilterMode.FirmwareUpdates, () =>
                        {
                            FilterSessions(ros => ros is RemoteFirmwareUpdateViewModel);
                        }
                    },
                    {
                        TimeLineFilterMode.In_OfficeSessions, () =>
                        {
                            FilterSessions(ros => ros is InOfficeTuningViewModel);
                        }
                    },
                };

                // Read once here. UpdateRemoteFineTuningControls requires it before it enables the
                // fine-tuning switch.
                CanModify = _SessionHandler?.CanModifySession ?? false;

                // Without a timeline service the sign-in check never runs, so IsInitialized stays
                // false and OnNavigatedTo never refreshes.
                if (_TimelineCloudServices != null)
                {
                    _TimelineCloudServices.IsUserSignedIn().Await((c) =>
                    {
                        _IsUserSignedIn = c;

                        if (!_IsUserSignedIn)
                        {
                            // Writing SignInRequired to the service means later readers of its
                            // Status, such as GetFilters and OnFilterChangedCommandExecuted, see
                            // the signed-out state before any refresh runs.
                            _TimelineCloudServices.Status = CloudResponseStatus.SignInRequired;
                        }
                        UpdateLiveAssist().Await(true);

                        IsInitialized = true;
                    });
                }
            }
        }

        /// <summary>
        /// Used by UpdateRemoteFineTuningControls, which runs inside Task.Run. From a background
        /// thread, BeginInvoke queues the switch update, so the caller can go on before the switch
        /// shows the new values. On the UI thread the action runs inline.
        /// </summary>
        private static void RunOnGuiThread(Action<bool, bool, ConsentResultModel> action, bool isEnabled, bool isServiceDown, ConsentResultModel consentModel)
        {
            if (action != null)
            {
                var dispatcher = Application.Current.Dispatcher;
                if (!dispatcher.CheckAccess())
                {
                    dispatcher.BeginInvoke(action, isEnabled, isServiceDown, consentModel);
                }
                else
                {
                    action(isEnabled, isServiceDown, consentModel);
                }
            }
        }

        public override Task InitializeAsync()
        {
            return DoInitializeAsync();
        }

        /// <summary>
        /// Consent is loaded first so that PatientConsentStatus is set before the items load.
        /// Passing initializing: true stops RefreshItems from taking its ConsentStatus shortcut
        /// during start-up.
        /// </summary>
        public async Task DoInitializeAsync()
        {
            IsDataReady = false;
            await RefreshPatientConsentAsync(cloudRefresh: true);
            await RefreshItems(initializing: true);
        }

        /// <summary>
        /// FilteredROSItems holds the service's own ROSItems collection object, so this Clear
        /// empties the service's list as well. Resetting IsInitialized lets a later Initialize run
        /// the setup again.
        /// </summary>
        public override void Dispose()
        {
            FilteredROSItems?.Clear();
            UnsubscribeFromEvents();
            _TimelineCloudServices.ClearSession();

            base.Dispose();
            IsInitialized = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised after a filter change, after each status display in DisplayResponseState and
        /// after a direct swap of the item source. It tells the tree that GetFilters and GetMatches
        /// may now return different results.
        /// </summary>
        public event EventHandler DataSourceChanged;

        public TimeLineFallBackTemplateMode TimeLineFallBackMode
        {
            get => _TimeLineFallBackMode;
            set
            {
                // When IsTAInSession is set, IsTimeLineEnabled is false and RefreshItems never
                // starts a cloud load. A Loading template would therefore never be replaced, so it
                // becomes EmptyData or SignInRequired instead.
                if (value == TimeLineFallBackTemplateMode.Loading && _SessionHandler.IsTAInSession)
                {
                    value = _IsUserSignedIn ? TimeLineFallBackTemplateMode.EmptyData : TimeLineFallBackTemplateMode.SignInRequired;
                }
                SetProperty(ref _TimeLineFallBackMode, value);
            }
        }

        public ROSItemsCollection FilteredROSItems
        {
            get => _FilteredROSItems;
            set => SetProperty(ref _FilteredROSItems, value);
        }

        public string CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get
            {
                // The three selection-based properties below share a walk: they take the first
                // selected row, then the first expanded data item under it. When either is missing
                // they fall back to an empty string or false. No property-changed is raised for
                // them in this class.
                var selectedRos = FilteredROSItems?.Where(i => i.IsSelected).FirstOrDefault();

                var selectedDataItem = selectedRos?.DataItems?.Where(d => d.IsExpanded).FirstOrDefault();

                return selectedDataItem?.CloudMajorFirmwareVersionNotSupportedToolTip ?? string.Empty;
            }
        }

        public bool HasCloudFirmwareVersionMismatch
        {
            get
            {
                var selectedRos = FilteredROSItems?.Where(i => i.IsSelected).FirstOrDefault();

                var selectedDataItem = selectedRos?.DataItems?.Where(d => d.IsExpanded).FirstOrDefault();

                return selectedDataItem?.HasCloudFirmwareVersionMismatch ?? false;
            }
        }
        public string CloudFirmwareVersionMismatchToolTip
        {
            get
            {
                var selectedRos = FilteredROSItems?.Where(i => i.IsSelected).FirstOrDefault();

                var selectedDataItem = selectedRos?.DataItems?.Where(d => d.IsExpanded).FirstOrDefault();

                return selectedDataItem?.CloudFirmwareVersionMismatchToolTip ?? string.Empty;
            }
        }

        public TimeLineFilterMode SelectedFilter
        {
            get => _SelectedFilter;
            set
            {
                // The filter runs only when the value actually changes. ClearItems resets the
                // filter to AllSessions, which reruns the filter on the emptied collection only if
                // a different filter was active.
                if (SetProperty(ref _SelectedFilter, value))
                {
                    OnFilterChangedCommandExecuted();
                }
            }
        }

        public bool IsDataReady
        {
            get => _IsDataReady;
            set
            {
                // The setter has side effects beyond the property: the switch spinner shows only
                // while data is not ready and the timeline is enabled. Refresh can-execute is
                // re-raised even when the value is unchanged.
                SetProperty(ref _IsDataReady, value);
                if (RemoteFineTuningToggleSwitch != null)
                {
                    RemoteFineTuningToggleSwitch.IsLoading = !_IsDataReady && IsTimeLineEnabled;
                }
                RefreshCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsTimeLineEnabled
        {
            get
            {
                // Not backed by a field. Callers raise PropertyChanged for it by hand on
                // teleaudiology session events and on navigation.
                return !_SessionHandler.IsTAInSession;
            }
        }

        public bool IsCloudSupported
        {
            get
            {
                // True when either remote fine-tuning or remote firmware update is both enabled as
                // a service and supported by the fitted products.
                return (IsRemoteFineTuningSupported() || IsRemoteFirmwareUpdateSupported());
            }
        }

        public ObjectToggleSwitchItemViewModel RemoteFineTuningToggleSwitch
        {
            get => _RemoteFineTuningToggleSwitch;
            set => SetProperty(ref _RemoteFineTuningToggleSwitch, value);
        }

        public ObjectToggleSwitchItemViewModel LiveAssistToggleSwitch
        {
            get => _LiveAssistToggleSwitch;
            set => SetProperty(ref _LiveAssistToggleSwitch, value);
        }

        public bool IsLiveAssistSupported
        {
            get => _IsLiveAssistSupported;
            set => SetProperty(ref _IsLiveAssistSupported, value);
        }

        public LegalConsentState PatientConsentStatus
        {
            get => _PatientConsentStatus;
            set => SetProperty(ref _PatientConsentStatus, value);
        }

        public ObjectName PatientConsentStatusString
        {
            get => _PatientConsentStatusString;
            set => SetProperty(ref _PatientConsentStatusString, value);
        }

        public DateTime? PatientConsentStatusDate
        {
            get => _PatientConsentStatusDate;
            set => SetProperty(ref _PatientConsentStatusDate, value);
        }

        public IEnumerable<TimeLineFilterMode> TimeLineFilterList
        {
            get => _TimeLineFilterList;
            set => SetProperty(ref _TimeLineFilterList, value);
        }

        public IPatientContext RegionContext
        {
            get => _RegionContext;
            set
            {
                // Each non-null context is flagged with IsDataLoggingOrTimeLine. OnNavigatedTo
                // sets the same flag again on every arrival.
                SetProperty(ref _RegionContext, value);

                if (_RegionContext != null)
                {
                    RegionContext.IsDataLoggingOrTimeLine = true;
                }
            }
        }

        public bool NoPatientCloudId
        {
            get => _NoPatientCloudId;
            set => SetProperty(ref _NoPatientCloudId, value);
        }

        public ICommand FilterChangedCommand
        {
            get => _FilterChangedCommand;
            private set => SetProperty(ref _FilterChangedCommand, value);
        }

        public DelegateCommand TurnOnRemoteServicesCommand
        {
            // Exposed as TurnOnRemoteServicesCommand but stored in the field named
            // _TurnOnRemoteFineTuningCommand.
            get => _TurnOnRemoteFineTuningCommand;
            private set => SetProperty(ref _TurnOnRemoteFineTuningCommand, value);
        }

        public DelegateCommand EnableRemoteFineTuningCommand
        {
            get => _EnableRemoteFineTuningCommand;
            private set => SetProperty(ref _EnableRemoteFineTuningCommand, value);
        }

        public DelegateCommand LiveAssistCommand
        {
            get => _LiveAssistCommand;
            private set => SetProperty(ref _LiveAssistCommand, value);
        }

        public ICommand LaunchSessionCommand
        {
            get => _LaunchSessionCommand;
            private set => SetProperty(ref _LaunchSessionCommand, value);
        }

        public ICommand CloseSessionCommand
        {
            get => _CloseSessionCommand;
            private set => SetProperty(ref _CloseSessionCommand, value);
        }

        public ICommand SendSessionCommand
        {
            get => _SendSessionCommand;
            private set => SetProperty(ref _SendSessionCommand, value);
        }

        public DelegateCommand RefreshCommand
        {
            get => _RefreshCommand;
            private set => SetProperty(ref _RefreshCommand, value);
        }

        public ICommand ActionsPopupOpenedCommand
        {
            get => _ActionsPopupOpenedCommand;
            private set => SetProperty(ref _ActionsPopupOpenedCommand, value);
        }

        public BasePromptViewModel PromptViewModel
        {
            get => _PromptViewModel;
            set
            {
                // The two Has flags below are derived from PromptViewModel by type test, so they
                // are re-raised only when the prompt reference changes. In this class, ClearItems
                // is the only place that assigns it, always with null.
                if (SetProperty(ref _PromptViewModel, value))
                {
                    RaisePropertyChanged(nameof(HasFprPrompt));
                    RaisePropertyChanged(nameof(HasRsrPrompt));
                }
            }
        }

        public bool HasFprPrompt => PromptViewModel is FeedbackPromptViewModel;

        public bool HasRsrPrompt => PromptViewModel is RemoteServiceRequestPromptViewModel;

        #endregion

        #region ITimeLineDataProvider

        /// <summary>
        /// Yields six modes in display order. Only the first five have entries in _FilterAction;
        /// ConsentStatus is handled separately by RefreshItems as a consent-only refresh.
        /// </summary>
        public IEnumerable<TimeLineFilterMode> CreateTimeLineFilters()
        {
            yield return TimeLineFilterMode.AllSessions;
            yield return TimeLineFilterMode.OpenSessions;
            yield return TimeLineFilterMode.ClosedSessions;
            yield return TimeLineFilterMode.FirmwareUpdates;
            yield return TimeLineFilterMode.In_OfficeSessions;
            yield return TimeLineFilterMode.ConsentStatus;
        }

        /// <summary>
        /// Level 1 nodes are years and level 2 nodes are months. A month node takes its year from
        /// its Parent, which GetFilters links after building the tree. Values round-trip through
        /// ToString and TryParse from the DateTime values GetFilters stored. Rows need at least one
        /// visible data item, and they come back newest first.
        /// </summary>
        public IEnumerable GetMatches(HierarchyData filter)
        {
            if (filter == null)
            {
                return null;
            }

            IEnumerable<ROSItemViewModel> hierarchyItems = null;

            var level = filter.Level;
            if (level == 1) // Years
            {
                if (DateTime.TryParse(filter.Value.ToString(), out var date))
                {
                    // Example: a year node whose value has year Y returns every row dated in year
                    // Y that still has a visible data item after filtering.
                    hierarchyItems = FilteredROSItems.Where(ros => ros.FilteredDataItems.Any() && ros.Date.Year == date.Year)
                        .OrderByDescending(ros => ros.Date)
                        .ToList();
                }
            }
            else if (level == 2)  // Months
            {
                if (DateTime.TryParse(filter.Value.ToString(), out var date) &&
                    DateTime.TryParse(filter.Parent.Value.ToString(), out var parentDateTime))
                {
                    // Example: for a month node with month M whose parent has year Y, only rows
                    // dated in month M of year Y are returned. The month alone would also match
                    // the same month in other years.
                    hierarchyItems = FilteredROSItems.Where(ros => ros.FilteredDataItems.Any() && ros.Date.Year == parentDateTime.Year && ros.Date.Month == date.Month)
                        .OrderByDescending(ros => ros.Date)
                        .ToList();
                }
            }

            // Keeps at most one row selected: the first row that is already selected stays
            // selected and every other row is deselected. When no row is selected, all rows end up
            // deselected.
            var selectedItem = hierarchyItems.FirstOrDefault(item => item.IsSelected);
            hierarchyItems.ToList().ForEach(item => item.IsSelected = item.Equals(selectedItem));

            return hierarchyItems;
        }

        /// <summary>
        /// Returns null unless the user is signed in, the fine-tuning switch is checked and a
        /// collection exists. Otherwise it builds year nodes with their month children, selects a
        /// node, and returns the tree for the view to bind.
        /// </summary>
        public IEnumerable GetFilters()
        {
            if (!_IsUserSignedIn || !IsRftOn() || _FilteredROSItems == null)
            {
                return null;
            }

            // Side effect: while the service is still loading, the Loading template is shown
            // alongside the tree.
            if (_TimelineCloudServices.Status == CloudResponseStatus.BusyLoading)
            {
                TimeLineFallBackMode = TimeLineFallBackTemplateMode.Loading;
            }

            // Only rows with at least one visible data item count, so the filter in force decides
            // which years and months appear. GroupBy keeps the order in which keys first appear in
            // the collection, so node order follows the source order, not a sort.
            var years = FilteredROSItems?.Where(ros => ros?.FilteredDataItems?.Any() == true)?.GroupBy(ros => ros.Date.Year)?.Select(group => new HierarchyData
            {
                Parent = null,
                Level = 1,
                Value = new DateTime(group.Key, 1, 1),
                Children = group.GroupBy(r => r.Date.Month).Select(childGroup => new HierarchyData
                {
                    Level = 2,
                    Value = new DateTime(group.Key, childGroup.Key, 1),
                    Children = null
                }).ToList()
            }).ToList();

            // Parents are linked afterwards because an object initializer cannot refer to the node
            // it is creating. GetMatches needs Parent to read a month's year.
            years.ForEach(parent => parent.Children?.ToList().ForEach(child => child.Parent = parent));

            var resultCollections = new ObservableCollection<HierarchyData>(years);

            if (resultCollections.Any())
            {
                RemoteServiceRequestViewModel rsrViewModel = null;

                // The pending request id is looked up and cleared at once, so a failed lookup is
                // not retried on the next call.
                if (!string.IsNullOrWhiteSpace(_RsrId))
                {
                    rsrViewModel = FilteredROSItems.Find<RemoteServiceRequestViewModel>(_RsrId);
                    _RsrId = null;
                }

                if (rsrViewModel != null)
                {
                    if (rsrViewModel.Parent?.Date != null)
                    {
                        // Uses the request's Parent date, not the request's own, to find the year
                        // and month nodes to open.
                        var rsrParentYear = rsrViewModel.Parent.Date.Value.Year;
                        var rsrParentMonth = rsrViewModel.Parent.Date.Value.Month;

                        var firstYear = resultCollections.FirstOrDefault(item => item?.Value is DateTime date && date.Year == rsrParentYear);
                        if (firstYear != null)
                        {
                            firstYear.IsExpanded = true;
                            var firstMonth = firstYear.Children?.FirstOrDefault(item => item?.Value is DateTime date && date.Month == rsrParentMonth);

                            if (firstMonth != null)
                            {
                                firstMonth.IsSelected = true;
                                rsrViewModel.IsSelected = true;
                            }
                            else
                            {
                                _Logger.Log($"RSR parent (month={rsrParentMonth}) not found", Category.Error);
                                rsrViewModel = null;    // Month wasn't found. Fall back to default selection. 
                            }
                        }
                        else
                        {
                            _Logger.Log($"RSR parent (year={rsrParentYear}) not found", Category.Error);
                            rsrViewModel = null;        // Year wasn't found. Fall back to default selection. 
                        }
                    }
                    else
                    {
                        if (rsrViewModel.Parent == null)
                        {
                            _Logger.Log("RSR parent is null", Category.Error);
                        }
                        else
                        {
                            _Logger.Log("RSR parent date is not valid", Category.Error);
                        }

                        rsrViewModel = null; // RSR wasn't found. Fall back to default selection. 
                    }
                }


                // If there is no rsr to select we default-select the first item - using null checks in case the item or collection is null
                if (rsrViewModel == null)
                {
                    // First is safe because Any was checked above. The first year is expanded and
                    // its first month selected; a year without months is selected itself.
                    var firstItem = resultCollections.First();
                    firstItem.IsExpanded = true;
                    if (firstItem.Children?.Any() == true)
                    {
                        firstItem.Children.First().IsSelected = true;
                    }
                    else
                    {
                        firstItem.IsSelected = true;
                    }
                }
            }

            return resultCollections;
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Does nothing when the user is signed out, so the previous status and date stay on
        /// screen. With cloudRefresh false, the cached consent is used when one exists.
        /// Patient-specific consent is preferred over the general consent, and a missing consent
        /// shows NotRequired with no date.
        /// </summary>
        private async Task RefreshPatientConsentAsync(bool cloudRefresh)
        {
            var isSignedIn = await _AuthenticationServices.IsUserSignedIn();
            if (isSignedIn)
            {
                var getConsentDetailsFromCloud = cloudRefresh || _AuthenticationServices.CachedConsent == null;
                var consentResultModel = getConsentDetailsFromCloud ? await GetConsentResultModel() : _AuthenticationServices.CachedConsent;
                var patientConsentModel = consentResultModel?.PatientModel?.Consent ?? consentResultModel?.Consent;

                if (patientConsentModel is not null)
                {
                    var isPreconsented = await IsPreconsented();
                    // The status must be set before GetConsentStatusDate runs, because that method
                    // switches on the _PatientConsentStatus field that this setter writes.
                    PatientConsentStatus = GetPatientConsentStatus(consentResultModel.Status, patientConsentModel, isPreconsented);
                    PatientConsentStatusDate = GetConsentStatusDate(patientConsentModel);

                    // Only a Submitted cloud status writes the downloaded patient id and consent
                    // status back into the session's patient record.
                    if (consentResultModel.CloudStatus == ConsentCloudStatus.Submitted)
                    {
                        _SessionHandler.Patient.PatientCloudId = consentResultModel.PatientModel?.PatientID;
                        _SessionHandler.Patient.ConsentStatus = consentResultModel.Status;
                    }
                }
                else
                {
                    PatientConsentStatus = LegalConsentState.NotRequired;
                    PatientConsentStatusDate = null;
                }
                SetPatientConsentStatusString();
            }
        }

        /// <summary>
        /// Also called on language change, so the label re-reads its text in the new language.
        /// States without a case leave the resource id null.
        /// </summary>
        private void SetPatientConsentStatusString()
        {
            string resourceId = null;

            switch (_PatientConsentStatus)
            {
                case LegalConsentState.NotRequired:
                    resourceId = RunTimeStringIDs.StatusRequired;
                    break;
                case LegalConsentState.Accepted:
                    resourceId = RunTimeStringIDs.StatusAccepted;
                    break;
                case LegalConsentState.UpdateRequired:
                    resourceId = RunTimeStringIDs.StatusUpdateRequired;
                    break;
                case LegalConsentState.Expired:
                    resourceId = RunTimeStringIDs.StatusExpired;
                    break;
                case LegalConsentState.Rejected:
                    resourceId = RunTimeStringIDs.StatusRejected;
                    break;
                case LegalConsentState.Withdrawn:
                    resourceId = RunTimeStringIDs.StatusWithdrawn;
                    break;
                case LegalConsentState.Renewed:
                    resourceId = RunTimeStringIDs.StatusRenewed;
                    break;
            }

            PatientConsentStatusString = _StringManager?.GetString(resourceId);
        }

        /// <summary>
        /// The country comes from the cloud endpoints, or from the Market application preference
        /// when those are not available. Any non-null pre-consent details count as pre-consented.
        /// </summary>
        private async Task<bool> IsPreconsented()
        {
            var leftHiid = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Left)?.HIID;
            var rightHiid = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Right)?.HIID;
            var country = _CloudServices?.CountrySpecificEndpoints?.CountryCode ??
                          _ConfigMan.GetApplicationPreference("Market");
            var preConsent = await _AuthenticationServices.GetPreConsentDetailsAsync(rightHiid, leftHiid, country);

            return preConsent is not null;
        }

        /// <summary>
        /// A patient without extended info uses a last-fitted id of 0. Both ear ids are passed, and
        /// either may be null when that side has no instrument model.
        /// </summary>
        private Task<ConsentResultModel> GetConsentResultModel()
        {
            var leftHiid = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Left)?.HIID;
            var rightHiid = _SessionHandler.GetHearingInstrumentDataModel(EarSide.Right)?.HIID;
            var lastFittedId = (uint)(_SessionHandler.Patient.ExtendedInfo?.LastFittedId ?? 0);
            var country = _CloudServices?.CountrySpecificEndpoints?.CountryCode ??
                _ConfigMan.GetApplicationPreference("Market");

            var firstName = _SessionHandler.Patient.FirstName;
            var lastName = _SessionHandler.Patient.LastName;

            return _CloudServices?.PatientConsentServices?.DownloadConsent(_SessionHandler.Patient.PatientCloudId, rightHiid, leftHiid, lastFittedId, country, firstName, lastName);
        }

        /// <summary>
        /// Only NotRequired and Accepted are worked out again from the switch states. Other states,
        /// such as Expired or Rejected, pass through unchanged.
        /// </summary>
        private LegalConsentState GetPatientConsentStatus(LegalConsentState consentState, ConsentModel consentModel, bool isPreconsented)
        {
            _Logger.Log($"Getting consent status for ConsentType: {consentModel.ConsentType}. Incoming ConsentState: {consentState}", Category.Info);
            return consentState switch
            {
                LegalConsentState.NotRequired or LegalConsentState.Accepted => GetPatientConsentStatusApplyRft(consentState, consentModel.ConsentType, isPreconsented),
                _ => consentState,
            };
        }

        /// <summary>
        /// Pre-consent wins. Otherwise, with both switches off the result is NotRequired, and a
        /// matching consent type gives Accepted. Example: fine-tuning off, live assist on, type RFT
        /// gives Accepted. Fine-tuning on with type LiveAssist falls to the last branch and gives
        /// NotRequired, and that holds whether or not live assist is also on.
        /// </summary>
        private LegalConsentState GetPatientConsentStatusApplyRft(LegalConsentState consentState, ConsentTypes consentType, bool isPreconsented)
        {
            var isRftOn = IsRftOn();
            var isLiveAssistOn = IsLiveAssistOn();
            var consentStatus = consentState;

            if (isPreconsented)
            {
                consentStatus = LegalConsentState.Accepted;
            }
            else if (!isRftOn && !isLiveAssistOn)
            {
                consentStatus = LegalConsentState.NotRequired;
            }
            else if (isRftOn && consentType == ConsentTypes.RFT)
            {
                consentStatus = LegalConsentState.Accepted;
            }
            else if (!isRftOn && isLiveAssistOn &&
                (consentType == ConsentTypes.LiveAssist || consentType == ConsentTypes.RFT))
            {
                consentStatus = LegalConsentState.Accepted;
            }
            else
            {
                consentStatus = LegalConsentState.NotRequired;
            }

            _Logger.Log($"Getting consent status for ConsentType: {consentType}; ConsentState: {consentState}; Is Rft On? {(isRftOn ? "Yes" : "No")}; Is LA On? {(isLiveAssistOn ? "Yes" : "No")}; Result: {consentStatus}", Category.Info);

            return consentStatus;
        }

        /// <summary>
        /// Reads the UI switch, not the patient flag, so consent results depend on the switch state
        /// at the moment of the call.
        /// </summary>
        private bool IsRftOn()
        {
            return RemoteFineTuningToggleSwitch?.ToggleSwitch?.IsChecked ?? false;
        }

        private bool IsLiveAssistOn()
        {
            return LiveAssistToggleSwitch?.ToggleSwitch?.IsChecked ?? false;
        }

        /// <summary>
        /// The date shown depends on the status already stored: Accepted shows the accepted date,
        /// Expired shows the expiration date, and anything else shows the status-change date. Each
        /// is cut to its date part.
        /// </summary>
        private DateTime? GetConsentStatusDate(ConsentModel consentModel)
        {
            DateTime? consentStatusDate = null;

            if (consentModel is not null)
            {
                switch (_PatientConsentStatus)
                {
                    case LegalConsentState.Accepted:
                        consentStatusDate = consentModel.AcceptedDate.Date;
                        break;

                    case LegalConsentState.Expired:
                        consentStatusDate = consentModel.ExpirationDate.Date;
                        break;

                    default:
                        consentStatusDate = consentModel.StatusChangedDate.Date;
                        break;
                }
            }
            return consentStatusDate;
        }

        /// <summary>
        /// Fine-tuning support also requires a patient in the session; the firmware-update check
        /// below does not.
        /// </summary>
        private bool IsRemoteFineTuningSupported()
        {
            return _SessionHandler?.Patient != null && _SessionHandler.IsRftServiceEnabled() && _SessionHandler.IsRFTSupportedInProducts();
        }

        private bool IsRemoteFirmwareUpdateSupported()
        {
            return _SessionHandler.IsRfuServiceEnabled() && _SessionHandler.IsRFUSupportedInProducts();
        }

        #endregion

        #region Events

        /// <summary>
        /// Every subscription here has a matching Unsubscribe in UnsubscribeFromEvents, which
        /// Dispose calls.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<EnableServicesChanged>().Subscribe(OnEnableServicesChanged);
                _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
                _EventAggregator.GetEvent<ReadStatusChangedEvent>().Subscribe(OnReadStatusChanged);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Subscribe(OnTeleaudiologyStatusChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
            }
            if (StringService != null)
            {
                StringService.AfterLanguageChange += OnAfterLanguageChange;
            }
        }

        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            SetPatientConsentStatusString();
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<EnableServicesChanged>().Unsubscribe(OnEnableServicesChanged);
                _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
                _EventAggregator.GetEvent<ReadStatusChangedEvent>().Unsubscribe(OnReadStatusChanged);
                _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
                _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Unsubscribe(OnTeleaudiologyStatusChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            }

            if (StringService != null)
            {
                StringService.AfterLanguageChange -= OnAfterLanguageChange;
            }
        }

        private void OnTeleaudiologyStatusChanged(TeleaudiologyStatus obj)
        {
            UpdateLiveAssist().Await(true);
        }

        /// <summary>
        /// Runs a full control update with both services allowed, then refreshes live assist
        /// separately. The existing comment in the callback explains the flicker guard.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            UpdateControls(true, true).Await(() =>
            {
                if (!_IsUserSignedIn) // Avoid a flicker because Update controls is an async method and can override the state already set again
                {
                    IsDataReady = true;
                }
            });
            UpdateLiveAssist().Await(true);
        }

        /// <summary>
        /// Does not start a refresh: it only switches the template to the sign-in prompt.
        /// </summary>
        private void OnUserSignedOut(bool obj)
        {
            _IsUserSignedIn = false;
            TimeLineFallBackMode = TimeLineFallBackTemplateMode.SignInRequired;
        }

        /// <summary>
        /// The timeline's enablement depends on IsTAInSession, so only the binding is notified
        /// here.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            RaisePropertyChanged(nameof(IsTimeLineEnabled));
        }

        /// <summary>
        /// A null tuple means the fine-tuning permission changed: the switch is re-synced from
        /// IsRftServiceAllowed, but only while it is enabled. A tuple from the timeline service
        /// reports load progress. A value in Item2 marks the data ready, and a true Item3 passes
        /// the service's current status to DisplayResponseState.
        /// </summary>
        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            if (args == null)
            {
                if (RemoteFineTuningToggleSwitch?.ToggleSwitch.IsEnabled == true)
                {
                    RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked = _SessionHandler?.IsRftServiceAllowed() ?? false;
                }
            }
            else
            {
                if (args.Item1 is ITimelineCloudServices ros)
                {
                    IsDataReady = args.Item2.HasValue;

                    if (args.Item3)
                    {
                        DisplayResponseState(ros.Status).Await();
                    }
                }
            }
        }

        /// <summary>
        /// Only a null model acts: it closes the questionnaire dialog.
        /// </summary>
        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel model)
        {
            if (model == null && CyveZoDialogService != null)
            {
                CyveZoDialogService.RaiseRequestCloseDialogAsync("QuestionnaireView").Await();
            }
        }

        /// <summary>
        /// Hides or shows inner session items rather than removing them. Each row then rebuilds its
        /// FilteredDataItems, which GetFilters and GetMatches read.
        /// </summary>
        private void FilterSessions(Func<IRemoteOptimizationServiceViewModel, bool> predicate)
        {
            if (predicate != null && FilteredROSItems != null)
            {
                foreach (var item in FilteredROSItems)
                {
                    foreach (var dataItem in item.DataItems)
                    {
                        dataItem.Items.ToList().ForEach(ros => ros.IsVisible = predicate(ros));
                    }
                    item.UpdateFilteredDataItems();
                }
            }
        }

        /// <summary>
        /// With no matching action, as for ConsentStatus, nothing happens and the tree is not
        /// notified.
        /// </summary>
        private void OnFilterChangedCommandExecuted()
        {
            if (_FilterAction.ContainsKey(SelectedFilter))
            {
                _FilterAction[SelectedFilter](); // Filter or populate items
                // The empty template is forced only after a completed load. While loading, the
                // Loading template stays, so the view does not show an empty screen too early.
                if (_TimelineCloudServices.Status == CloudResponseStatus.Completed &&
                    FilteredROSItems?.Any(ros => ros.FilteredDataItems.Any()) != true)
                {
                    // corner case for selecting a filter with no items
                    // this case is not considered in DisplayResponseStatus
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.EmptyData;
                }

                DataSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A remote service request opens the close-request dialog with the request's parent as
        /// context. A fine-tuning item first asks for confirmation as an obsolete session. Any
        /// other item type does nothing.
        /// </summary>
        private async Task OnCloseSessionCommandExecuted(object ros)
        {
            if (ros is RemoteServiceRequestViewModel)
            {
                var dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.CloseRSRRequest) },
                    { "DialogContext", (ros as IRemoteOptimizationServiceViewModel)?.Parent },
                };

                await (CyveZoDialogService?.ShowDialogAsync("CloseRSRView", dialogParameters) ?? Task.CompletedTask);
            }
            else if (ros is RemoteFineTuningViewModel rftViewModel)
            {
                var dialogView = new MessageViewParameter
                {
                    Message = GetString(RunTimeStringIDs.ObsoleteSessionMessage),
                    Thumbnail = ProgressStates.Information,
                    PositiveLabel = GetString(RunTimeStringIDs.Yes),
                    NegativeLabel = GetString(RunTimeStringIDs.No)
                };

                var parameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.ObsoleteRFT) },
                    { "MessageViewParameter", dialogView },
                    { "DialogContext", rftViewModel }
                };

                // Without a dialog service the result is None, which the confirmation handler
                // ignores.
                var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                await OnConfirmObsoleteSessionDialogClosed(dialogResult);
            }

        }

        /// <summary>
        /// The item comes back from the dialog result's DialogContext parameter. If that parameter
        /// is missing or of another type, nothing is closed.
        /// </summary>
        private async Task OnConfirmObsoleteSessionDialogClosed(IDialogResult dialogResult)
        {
            if (dialogResult?.Result == ButtonResult.Yes && dialogResult.Parameters != null)
            {
                var rftViewModel = dialogResult.Parameters.SafeTryGetValue<IRemoteOptimizationServiceViewModel>("DialogContext", out var isOk);
                if (isOk)
                {
                    await CloseRft(rftViewModel);
                }
            }
        }

        /// <summary>
        /// The status change runs as the progress dialog's action, so the wait dialog stays open
        /// for the whole cloud call.
        /// </summary>
        private Task CloseRft(IRemoteOptimizationServiceViewModel ros)
        {
            var dialogParameter = new ProgressViewParameter
            {
                Text = GetString(RunTimeStringIDs.Please_Wait),
                Action = () => ChangeRFTStatusProgress(ros)
            };

            var parameters = new DialogParameters
            {
                { "ProgressViewParameter", dialogParameter }
            };
            return CyveZoDialogService?.ShowDialogAsync("ProgressView", parameters, true, "SecondaryHiddenTitleModalDialogWindow") ?? Task.CompletedTask;
        }

        /// <summary>
        /// The dispenser's first and last names come from the current token and are null when there
        /// is no token.
        /// </summary>
        private async Task ChangeRFTStatusProgress(IRemoteOptimizationServiceViewModel ros)
        {
            SecureToken token = await _TimelineCloudServices.GetToken();

            await _TimelineCloudServices.ChangeRFTStatus(ros.ID, (ros as RemoteFineTuningViewModel).Description, RFTStatus.DeletedByDispenser, token?.FirstName, token?.LastName);
        }

        /// <summary>
        /// The item must be an open session. A fine-tuning item already deleted by the dispenser or
        /// rejected by the app cannot be closed. Other open items fall back to SavedInCloud and can
        /// be closed. The popup's open event re-queries this check.
        /// </summary>
        private bool CanExecuteCloseSession(object obj)
        {
            bool canExecute = (obj as IRemoteOptimizationServiceViewModel)?.IsOpenSession ?? false;
            if (canExecute)
            {
                var rft = obj as FineTuningViewModel;
                var rftStatus = rft?.RFTStatus ?? RFTStatus.SavedInCloud;
                if (rftStatus == RFTStatus.DeletedByDispenser || rftStatus == RFTStatus.ReJectedByApp)
                {
                    canExecute = false;
                }
            }
            return canExecute;
        }

        /// <summary>
        /// Copies the id, description and notes into a separate data model, so the send dialog
        /// works on that model rather than on the row.
        /// </summary>
        private async Task OnSendSessionCommandExecuted(object rftOject)
        {
            if (rftOject is FineTuningViewModel rft)
            {
                var dlgDataModel = new SendRftDataModel
                {
                    RFTID = rft.ID,
                    Description = rft.Description,
                    Notes = rft.Notes
                };
                var dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.SendRftSession) },
                    { "DialogContext", dlgDataModel },
                };

                await (CyveZoDialogService?.ShowDialogAsync("SendRFTView", dialogParameters) ?? Task.CompletedTask);
            }
        }

        private bool CanExecuteSendSession(object rft)
        {
            return (rft as FineTuningViewModel)?.IsReadyToSend ?? false;
        }

        private Task OnRefreshCommandExecuted()
        {
            return RefreshItems();
        }

        /// <summary>
        /// IsDataReady is cleared first to disable Refresh. When UpdateControls returns false,
        /// nothing in this method sets IsDataReady back.
        /// </summary>
        private async Task RefreshItems(bool initializing = false)
        {
            IsDataReady = false;

            // With the ConsentStatus filter selected, a user refresh reloads only consent from the
            // cloud and leaves the session items as they are.
            if (!initializing && SelectedFilter == TimeLineFilterMode.ConsentStatus)
            {
                await RefreshPatientConsentAsync(cloudRefresh: true);
                IsDataReady = true;
                return;
            }

            if (await UpdateControls().ConfigureAwait(true))
            {
                if (IsTimeLineEnabled)
                {
                    if (_IsUserSignedIn)
                    {
                        // Shows the Loading template and then starts the service reload.
                        // IsDataReady stays false until the service reports back through
                        // OnReadStatusChanged.
                        await DisplayResponseState(CloudResponseStatus.BusyLoading).ConfigureAwait(true);
                        _TimelineCloudServices.ReLoad();
                    }
                    else
                    {
                        await DisplayResponseState(CloudResponseStatus.SignInRequired).ConfigureAwait(true);
                        IsDataReady = true;
                    }
                }
                else
                {
                    // With the timeline disabled during IsTAInSession, the service's items are
                    // shown as they are, without a status template.
                    FilteredROSItems = _TimelineCloudServices.ROSItems;
                    DataSourceChanged?.Invoke(this, EventArgs.Empty);
                    IsDataReady = true;
                }
            }
        }

        private bool CanRefreshItems()
        {
            return (IsRemoteFineTuningSupported() || IsRemoteFirmwareUpdateSupported()) && IsDataReady;
        }

        /// <summary>
        /// Every instrument's power level must match the current device configuration for its ear.
        /// A null or empty list counts as a match. Example: a left ear that matches and a right ear
        /// that differs gives false.
        /// </summary>
        private bool SamePowerLevel(List<HearingInstrumentDataModel> hearingInstruments)
        {
            bool sameDevicePowerLevel = true;
            if (hearingInstruments != null)
            {
                foreach (HearingInstrumentDataModel hi in hearingInstruments)
                {
                    sameDevicePowerLevel &= hi.PowerLevel == _SessionHandler.GetCurrentDeviceConfiguration(hi.EarSide);
                }
            }
            return sameDevicePowerLevel;
        }

        /// <summary>
        /// Row state, such as open or closed and ready to send, is not observed by the commands, so
        /// their CanExecute is re-queried each time the actions popup opens. Any exception is
        /// logged rather than thrown.
        /// </summary>
        private void ActionsPopupOpened()
        {
            try
            {
                (LaunchSessionCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
                (CloseSessionCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
                (SendSessionCommand as DelegateCommandBase)?.RaiseCanExecuteChanged();
            }
            catch (Exception e)
            {
                _Logger.Log("ActionsPopupOpened: " + e.Message, Category.Error);
            }
        }

        /// <summary>
        /// A ratings row is swapped for the fine-tuning item with the same ID from the service's
        /// collection; the result is null when no such item exists.
        /// </summary>
        private object ProcessRatingsViewModel(object ros)
        {
            // Convert RemoteFineTuningRatingsViewModel to FineTuningViewModel
            if (ros is RemoteFineTuningRatingsViewModel rftViewModel)
            {
                ros = _TimelineCloudServices.ROSItems.Find<FineTuningViewModel>(rftViewModel.ID);
            }
            return ros;
        }

        /// <summary>
        /// Only expander header rows are handled. When CanLaunchSession refuses, because the item
        /// is already what the session holds, the user is taken straight to the fitting page.
        /// Launching a row also marks it as read.
        /// </summary>
        internal async Task LaunchSession(object ros)
        {
            if (ros is not IExpanderViewOptimizationViewModel headerItem)
            {
                return;
            }

            if (CanLaunchSession(headerItem))
            {
                // Update the unread state in the items
                if (headerItem.IsUnread)
                {
                    headerItem.IsUnread = false;
                }
                ros = ProcessRatingsViewModel(headerItem);
                if (ros is RemoteServiceRequestViewModel rsrViewModel)
                {
                    // A remote service request is launched together with the fine-tuning item that
                    // FindFineTuningViewModel finds for it, which may be null.
                    await LaunchSessionHelper(_TimelineCloudServices.ROSItems.FindFineTuningViewModel(rsrViewModel), rsrViewModel);
                }
                else if (ros is FineTuningViewModel rftViewModel)
                {
                    await LaunchSessionHelper(rftViewModel, null);
                }
            }
            else
            {
                NavigateToFitting();
            }
        }

        /// <summary>
        /// A remote service request can launch unless it is already the one active in the session.
        /// A fine-tuning item can launch unless its last-fitted id, read as a timestamp, equals the
        /// host data's timestamp. Any other type cannot launch.
        /// </summary>
        private bool CanLaunchSession(object ros)
        {
            bool canLaunch = false;
            ros = ProcessRatingsViewModel(ros);
            if (ros is RemoteServiceRequestViewModel rsrViewModel)
            {
                var currentRsr = _SessionHandler?.GetRemoteServiceRequestModel();
                canLaunch = currentRsr?.Id != rsrViewModel.ID;
            }
            else if (ros is FineTuningViewModel rftViewModel)
            {
                // Both sides are compared in UTC, so a difference only in time zone offset does
                // not count as a different fitting.
                var hostTimestamp = rftViewModel.DataModel.LastFittedID.ToDateTimeOffset().UtcDateTime;
                canLaunch = (_HostHandler.TimestampHostData?.UtcDateTime != hostTimestamp);
            }

            return canLaunch;
        }

        /// <summary>
        /// With neither item present, the launch error is shown. A request without a fine-tuning
        /// item skips the power-level check. On a mismatch, an error dialog replaces the
        /// confirmation. Both items travel to the close handler inside a nested parameter set.
        /// </summary>
        private async Task LaunchSessionHelper(FineTuningViewModel rft, RemoteServiceRequestViewModel rsr)
        {
            if (rft != null || rsr != null)
            {
                if (rft == null || SamePowerLevel(rft.DataModel?.HearingInstruments)) // Check if device is on the same power level
                {
                    var dialogView = new MessageViewParameter
                    {
                        Message = GetString(RunTimeStringIDs.LoadFittingWarningMessage),
                        Thumbnail = ProgressStates.Warning,
                        PositiveLabel = GetString(RunTimeStringIDs.OK),
                        NeutralLabel = GetString(RunTimeStringIDs.Cancel)
                    };

                    var dialogParameter = new DialogParameters
                    {
                        { "FineTuningViewModel", rft },
                        { "RemoteServiceRequestViewModel", rsr }
                    };

                    var parameters = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.LaunchingSession) },
                        { "MessageViewParameter", dialogView },
                        { "DialogContext", dialogParameter }
                    };

                    var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                    await LaunchSessionHelperDialogClosed(dialogResult);
                }
                else
                {
                    await NotifyDifferentPowerLevel();
                }
            }
            else
            {
                await NotifyLaunchError();
            }
        }

        /// <summary>
        /// Unpacks the nested parameters that LaunchSessionHelper placed under DialogContext.
        /// Missing entries come back as null, which LoadFittingData then checks.
        /// </summary>
        private async Task LaunchSessionHelperDialogClosed(IDialogResult dialogResult)
        {
            if (dialogResult?.Result == ButtonResult.Yes && dialogResult.Parameters != null)
            {
                var dialogParameters = dialogResult.Parameters.SafeTryGetValue<DialogParameters>("DialogContext", out var isOk);
                if (isOk)
                {
                    var fineTuningViewModel = dialogParameters.SafeTryGetValue<FineTuningViewModel>("FineTuningViewModel");
                    var rsrViewModel = dialogParameters.SafeTryGetValue<RemoteServiceRequestViewModel>("RemoteServiceRequestViewModel");

                    await LoadFittingData(fineTuningViewModel, rsrViewModel);
                }
            }
        }

        private Task NotifyDifferentPowerLevel()
        {
            var dialogView = new MessageViewParameter
            {
                Message = GetString(RunTimeStringIDs.LoadingDifferentPowerLevel),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = GetString(RunTimeStringIDs.OK)
            };

            var parameters = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.LaunchingSession) },
                { "MessageViewParameter", dialogView }
            };

            return CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
        }

        private Task NotifyLaunchError()
        {
            var dialogView = new MessageViewParameter
            {
                Message = GetString(RunTimeStringIDs.LoadingFittingFailed),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = GetString(RunTimeStringIDs.OK)
            };

            var parameters = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.LaunchingSession) },
                { "MessageViewParameter", dialogView }
            };
            return CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// The load runs as the progress dialog's action, and its result is captured in isSuccess.
        /// If the action fails to set it, isSuccess stays false and the launch error dialog
        /// follows.
        /// </summary>
        private async Task LoadFittingData(FineTuningViewModel remoteFineTuning, RemoteServiceRequestViewModel rsr)
        {
            if (remoteFineTuning != null || rsr != null) // Proceed in case HL did a session from Launch RSR
            {
                var isSuccess = false;
                var progress = new ProgressViewParameter
                {
                    Text = GetString(RunTimeStringIDs.Please_Wait),
                    Action = async () => isSuccess = await LoadFittingDataProgress(remoteFineTuning, rsr).ConfigureAwait(false),
                };
                var parameters = new DialogParameters
                {
                    { "ProgressViewParameter", progress }
                };
                await CyveZoDialogService?.ShowDialogAsync("ProgressView", parameters, true, "SecondaryHiddenTitleModalDialogWindow");

                if (!isSuccess)
                {
                    await NotifyLaunchError();
                }
            }
        }

        /// <summary>
        /// The last-fitted id comes from the fine-tuning item, or else from the request's first
        /// instrument with a non-zero id. Without either, 0 is passed. DFS calibration and program
        /// processing run whatever the load result. Session launch, firmware-version update and
        /// navigation happen only on Success.
        /// </summary>
        private async Task<bool> LoadFittingDataProgress(FineTuningViewModel remoteFineTuning, RemoteServiceRequestViewModel rsr)
        {
            var messageResult = CommunicationStatusMessage.None;
            uint? lastFittedId = null;

            if (remoteFineTuning != null)
            {
                lastFittedId = remoteFineTuning.DataModel?.LastFittedID;
            }
            else if (rsr != null)
            {
                lastFittedId = rsr.DataModel?.HearingInstruments?.FirstOrDefault(hi => (hi?.LastFittedID ?? 0) != 0)?.LastFittedID;
            }

            RemoteServiceRequestModel rsrn = null;
            if (rsr != null)
            {
                rsrn = await rsr.CreateRemoteServiceModel().ConfigureAwait(true);
                if (rsrn == null)
                {   // Error setting participant - skip the rest
                    // A failed request-model creation returns true, so the caller shows no second,
                    // generic launch error on top of it.
                    return true;
                }
            }

            messageResult = await _HostHandler.LoadFittingDataToSession(lastFittedId.GetValueOrDefault()).ConfigureAwait(true);

            await _DfsCalibrationHandler.UseDFSFromSession(_SessionHandler.GetActiveProductSide()).ConfigureAwait(true);
            await _ProgramsHandler.ProcessDFSFeatures(_SessionHandler.GetActiveProductSide()).ConfigureAwait(true);
            await _ProgramsHandler.StartCurrentPrograms().ConfigureAwait(true);

            if (messageResult == CommunicationStatusMessage.Success)
            {
                _SessionHandler.LaunchRemoteServiceRequest(rsrn);
                await _SessionHandler.UpdateSessionToCurrentMajorFWVersion().ConfigureAwait(true);
                NavigateToFitting();
            }
            // Any result other than None counts as success for the caller, including failures that
            // are not Success.
            return messageResult != CommunicationStatusMessage.None;
        }

        private void NavigateToFitting()
        {
            _RegionManager.NavigateTo("FittingPage").In("MainContent");
        }

        #endregion

        #region Cloud Services

        /// <summary>
        /// Returns whether the cloud views can load. DisplayResponseState calls it with both flags
        /// false. That path skips the first block, and it can reach DisplayResponseState again only
        /// through the check after the cloud calls, which needs the template to still be Loading.
        /// This keeps the two methods from calling each other without end.
        /// </summary>
        private async Task<bool> UpdateControls(bool isRftEnabled = true, bool isRfuEnabled = true)
        {
            var isEnabled = isRftEnabled;
            _IsCloudDisabled = false;

            if (isEnabled)
            {
                // Loading is set first so the check after the cloud calls can tell whether any
                // status display has replaced it.
                TimeLineFallBackMode = TimeLineFallBackTemplateMode.Loading;

                RaisePropertyChanged(nameof(IsCloudSupported));
                if (!IsCloudSupported)
                {
                    await DisplayResponseState(CloudResponseStatus.ProductROSDisabled).ConfigureAwait(true);
                    isRftEnabled = isRfuEnabled = false;
                }
                else if (_IsUserSignedIn)
                {
                    // The internet probe runs on the thread pool. Its result decides both service
                    // flags at once.
                    isEnabled = await Task.Run(async () => isEnabled = await InternetConnectionHelper.HasInternetConnection()).ConfigureAwait(true);
                    isRfuEnabled = isRftEnabled = isEnabled;
                    if (!isEnabled)
                    {
                        await DisplayResponseState(CloudResponseStatus.NoInternetConnection).ConfigureAwait(true);
                    }
                }
                else
                {
                    await DisplayResponseState(CloudResponseStatus.SignInRequired).ConfigureAwait(true);
                    isRfuEnabled = isRftEnabled = isEnabled = false;
                }
            }

            var tasks = new List<Task<CloudStatus?>>();

            // Both cloud checks run in parallel on pool threads. The fine-tuning check marshals
            // its switch update back through RunOnGuiThread.
            var updateRFTTask = Task.Run(() => UpdateRemoteFineTuningControls(isRftEnabled));
            var updateRFUTask = Task.Run(() => UpdateRemoteFirmwareUpdateControls(isRfuEnabled));
            tasks.Add(updateRFTTask);
            tasks.Add(updateRFUTask);

            bool tasksResult = true;
            try
            {
                // If either check throws, both statuses stay null and the classification below is
                // skipped, so the method returns false.
                await Task.WhenAll(tasks).ConfigureAwait(true);
            }
            catch (Exception)
            {
                isEnabled = false;
                tasksResult = false;
            }

            // An enabled but unchecked fine-tuning switch with no other status shown means the
            // patient has not turned services on, so the disabled-services template is used.
            if (TimeLineFallBackMode == TimeLineFallBackTemplateMode.Loading && RemoteFineTuningToggleSwitch.ToggleSwitch.IsEnabled && !RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked)
            {
                await DisplayResponseState(CloudResponseStatus.CloudServicesDisabled).ConfigureAwait(true);
            }

            CloudStatus? cloudRFTStatus = null;
            if (tasksResult)
            {
                cloudRFTStatus = updateRFTTask.Result;
            }

            CloudStatus? cloudRFUStatus = null;
            if (tasksResult)
            {
                cloudRFUStatus = updateRFUTask.Result;
            }

            // Statuses are checked in order: both Down gives disabled services,
            // AuthenticationRequired from either gives sign-in, and Unknown from either gives no
            // internet. Example: fine-tuning Up and firmware Unknown give NoInternetConnection and
            // false. Fine-tuning Down and firmware Up match none of these, and the method returns
            // true.
            if (isEnabled && cloudRFTStatus.HasValue && cloudRFUStatus.HasValue)
            {
                var rftDown = cloudRFTStatus.Value == CloudStatus.Down;
                var rfuDown = cloudRFUStatus.Value == CloudStatus.Down;
                if (rftDown && rfuDown)
                {
                    _IsCloudDisabled = true;
                    await DisplayResponseState(CloudResponseStatus.CloudServicesDisabled).ConfigureAwait(true);
                    isEnabled = false;
                }
                else
                {
                    var signInRequired = cloudRFTStatus.Value == CloudStatus.AuthenticationRequired || cloudRFUStatus.Value == CloudStatus.AuthenticationRequired;
                    if (signInRequired)
                    {
                        // AuthenticationRequiredEvent is published only on the change from signed
                        // in to signed out, so repeated checks do not publish it again.
                        if (_IsUserSignedIn)
                        {
                            _IsUserSignedIn = false;
                            _EventAggregator?.GetEvent<AuthenticationRequiredEvent>()?.Publish(false);
                        }
                        await DisplayResponseState(CloudResponseStatus.SignInRequired).ConfigureAwait(true);
                        isEnabled = false;
                    }
                    else
                    {
                        var noInternet = cloudRFTStatus.Value == CloudStatus.Unknown || cloudRFUStatus.Value == CloudStatus.Unknown;
                        if (noInternet)
                        {
                            await DisplayResponseState(CloudResponseStatus.NoInternetConnection).ConfigureAwait(true);
                            isEnabled = false;
                        }
                    }
                }
            }

            UpdateLiveAssist().Await(true);

            return isEnabled;
        }

        /// <summary>
        /// Live assist is supported unless its status is Disabled or Off. The switch follows the
        /// session's sign-in state and is checked only when enabled and Connected. Expired, Revoked
        /// and Undefined disable it, each with its own tooltip. Any status without a case leaves
        /// the tooltip id null.
        /// </summary>
        public async Task UpdateLiveAssist()
        {
            IsLiveAssistSupported = (_SessionHandler.TeleaudiologyStatus != TeleaudiologyStatus.Disabled) && (_SessionHandler.TeleaudiologyStatus != TeleaudiologyStatus.Off);

            if (IsLiveAssistSupported)
            {
                LiveAssistToggleSwitch.ToggleSwitch.IsEnabled = _SessionHandler.IsUserSignedIn;
                LiveAssistToggleSwitch.ToggleSwitch.IsChecked = LiveAssistToggleSwitch.ToggleSwitch.IsEnabled && _SessionHandler.TeleaudiologyStatus == TeleaudiologyStatus.Connected;

                string tooltipID = null;
                switch (_SessionHandler.TeleaudiologyStatus)
                {
                    case TeleaudiologyStatus.Expired:
                        tooltipID = RunTimeStringIDs.LiveAssistAccessExpired;
                        LiveAssistToggleSwitch.ToggleSwitch.IsEnabled = false;
                        break;
                    case TeleaudiologyStatus.Revoked:
                        tooltipID = RunTimeStringIDs.LiveAssistAccessRevoked;
                        LiveAssistToggleSwitch.ToggleSwitch.IsEnabled = false;
                        break;
                    case TeleaudiologyStatus.Undefined:
                        tooltipID = RunTimeStringIDs.LiveAssistAccessUndefined;
                        LiveAssistToggleSwitch.ToggleSwitch.IsEnabled = false;
                        break;
                    case TeleaudiologyStatus.On:
                    case TeleaudiologyStatus.Connected:
                        tooltipID = RunTimeStringIDs.LiveAssistInfo;
                        break;
                }

                // Consent is downloaded on every call, so its tooltip override reflects the
                // current switch states.
                var consentModel = await GetConsentResultModel();
                if (IsRftLiveAssistOnOf(consentModel))
                {
                    tooltipID = RunTimeStringIDs.LiveAssistOnOffStatusLabel;
                }

                LiveAssistToggleSwitch.ToggleSwitch.ToolTip = GetString(tooltipID);
            }
        }

        /// <summary>
        /// Tooltip priority: service not enabled, then product not supported, then service down,
        /// then the normal info text. A consent that covers only the switch that is on overrides
        /// all of these.
        /// </summary>
        private void UpdateRemoteFineTuningToggleSwitchItem(bool isEnabled, bool isServiceDown, ConsentResultModel consentModel)
        {
            RemoteFineTuningToggleSwitch.ToggleSwitch.IsEnabled = isEnabled;
            RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked = _SessionHandler?.Patient?.AllowRemoteFineTuning ?? false;
            if (!_SessionHandler.IsRftServiceEnabled())
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.YouMustTurnOnRemoteServices);
            }
            else if (!IsRemoteFineTuningSupported())
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip =
                    StringService.Description(TimeLineFallBackTemplateMode.ProductROSDisabled);
            }
            else if (isServiceDown)
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip = StringService.Description(TimeLineFallBackTemplateMode.CloudServicesDown);
            }
            else
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.RemoteServiceInfo);
            }

            if (IsRftLiveAssistOnOf(consentModel))
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.RftOnOffStatusLabel);
            }
            TurnOnRemoteServicesCommand?.RaiseCanExecuteChanged();
            RefreshCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// True when exactly one switch is on and the consent type matches that switch. Example:
        /// fine-tuning on, live assist off and type RFT give true; both switches on give false.
        /// </summary>
        private bool IsRftLiveAssistOnOf(ConsentResultModel consentModel)
        {
            return consentModel?.Consent != null &&
                (!IsRftOn() && IsLiveAssistOn() && consentModel.Consent.ConsentType == ConsentTypes.LiveAssist ||
                IsRftOn() && !IsLiveAssistOn() && consentModel.Consent.ConsentType == ConsentTypes.RFT);
        }

        /// <summary>
        /// The cloud status is always fetched and returned, even when the switch will be disabled.
        /// Enabling requires the caller's flag, product support, CanModify, programming mode and an
        /// Up cloud. The method returns null when the switch or the service is missing.
        /// </summary>
        private async Task<CloudStatus?> UpdateRemoteFineTuningControls(bool isEnabled = true)
        {
            CloudStatus? cloudStatus = null;

            if (RemoteFineTuningToggleSwitch != null && _TimelineCloudServices != null)
            {
                cloudStatus = await _TimelineCloudServices.CheckCloudStatus().ConfigureAwait(true);

                isEnabled = isEnabled && IsRemoteFineTuningSupported() && CanModify && IsSessionInProgrammingMode();
                if (isEnabled)
                {
                    isEnabled = cloudStatus == CloudStatus.Up;
                }

                var consentModel = await GetConsentResultModel();
                RunOnGuiThread(UpdateRemoteFineTuningToggleSwitchItem, isEnabled, cloudStatus == CloudStatus.Down, consentModel);
            }
            return cloudStatus;
        }

        /// <summary>
        /// Only queries the firmware-update cloud status; no control is changed here.
        /// </summary>
        private async Task<CloudStatus?> UpdateRemoteFirmwareUpdateControls(bool isEnabled = true)
        {
            CloudStatus? cloudStatus = null;
            if (_TimelineCloudServices != null)
            {
                cloudStatus = await _TimelineCloudServices.CheckRfuCloudStatus().ConfigureAwait(true);
            }
            return cloudStatus;
        }

        /// <summary>
        /// True when the current date of the timeline holds an installed remote fine-tuning.
        /// </summary>
        internal bool IsLatestPackageInstalled()
        {
            // Comparing with true turns a missing service or collection into false.
            return _TimelineCloudServices?.ROSItems?.Any(item => item.IsCurrent && item.HasInstalledRFT) == true;
        }

        private bool IsSessionInProgrammingMode()
        {
            return _SessionHandler != null && _SessionHandler.Mode == FittingMode.ProgrammingMode;
        }

        /// <summary>
        /// Sets the patient flag only from the enabled, unchecked state that CanTurnOnCommand also
        /// requires. The published EnableServicesChanged event then syncs the switch through this
        /// class's own handler.
        /// </summary>
        private void OnTurnOnCommandExecuted()
        {
            if (CanTurnOnCommand())
            {
                if (RemoteFineTuningToggleSwitch?.ToggleSwitch.IsEnabled == true &&
                    RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked == false)
                {
                    _SessionHandler.Patient.AllowRemoteFineTuning = true;
                }

                _EventAggregator.GetEvent<EnableServicesChanged>().Publish();
            }
        }

        private bool CanTurnOnCommand()
        {
            if (RemoteFineTuningToggleSwitch?.ToggleSwitch.IsEnabled == true)
            {
                return !RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked;
            }

            return false;
        }

        /// <summary>
        /// The patient flag is written before the event is published, so OnEnableServicesChanged
        /// reads the new value. Republishing the teleaudiology status also triggers
        /// UpdateLiveAssist here. Consent is then worked out again from the cache, without a cloud
        /// download, and the controls are updated.
        /// </summary>
        private void OnEnableRFTCommandExecuted()
        {
            if (_SessionHandler?.Patient != null)
            {
                _SessionHandler.Patient.AllowRemoteFineTuning = RemoteFineTuningToggleSwitch?.ToggleSwitch.IsChecked ?? false;

                _EventAggregator.GetEvent<EnableServicesChanged>().Publish();

                // Inform rest of the application that TA status was changed
                _EventAggregator.GetEvent<TeleaudiologyStatusChangedEvent>().Publish(_SessionHandler.TeleaudiologyStatus);
                RefreshPatientConsentAsync(cloudRefresh: false).Await(true);
                UpdateControls().Await(true);
            }
            else
            {
                _Logger.Log("Patient should not be null", Category.Error);
            }
        }

        /// <summary>
        /// Maps the switch to Connected or On. Consent is then worked out again from the cache,
        /// because the result depends on which switches are on.
        /// </summary>
        private void OnLiveAssistCommandExecuted()
        {
            if (_SessionHandler != null)
            {
                _SessionHandler.TeleaudiologyStatus = LiveAssistToggleSwitch.ToggleSwitch.IsChecked ? TeleaudiologyStatus.Connected : TeleaudiologyStatus.On;
                RefreshPatientConsentAsync(cloudRefresh: false).Await(true);
            }
        }

        /// <summary>
        /// Syncs the switch from the patient flag. When the timeline is enabled, a full refresh
        /// runs before the commands are re-queried; otherwise they are re-queried at once.
        /// </summary>
        private void OnEnableServicesChanged()
        {
            if (RemoteFineTuningToggleSwitch != null)
            {
                RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked = _SessionHandler.Patient.AllowRemoteFineTuning;
            }

            void UpdateCommands()
            {
                RefreshCommand?.RaiseCanExecuteChanged();
                TurnOnRemoteServicesCommand?.RaiseCanExecuteChanged();
            }

            if (IsTimeLineEnabled)
            {
                RefreshItems().Await(() =>
                {
                    UpdateCommands();
                });
            }
            else
            {
                UpdateCommands();
            }
        }

        /// <summary>
        /// Sets the service status before UpdateControls runs, so a signed-in user sees loading and
        /// a signed-out user sees the sign-in prompt. Consent is downloaded again because it
        /// depends on the signed-in account.
        /// </summary>
        private void OnUserSignedIn(bool isUserSignedIn)
        {
            _IsUserSignedIn = isUserSignedIn;
            _TimelineCloudServices.Status = _IsUserSignedIn ? CloudResponseStatus.BusyLoading : CloudResponseStatus.SignInRequired;
            UpdateControls().Await(true);
            if (!_IsUserSignedIn)
            {
                IsDataReady = true;
            }
            UpdateLiveAssist().Await(true);
            RefreshPatientConsentAsync(cloudRefresh: true).Await(true);
        }
        #endregion

        #region Private Technique

        /// <summary>
        /// Because FilteredROSItems holds the service's collection, clearing it also empties the
        /// service's items. The filter goes back to AllSessions and any prompt is dropped.
        /// </summary>
        private void ClearItems()
        {
            FilteredROSItems?.Clear();
            SelectedFilter = TimeLineFilterMode.AllSessions;
            PromptViewModel = null;
        }

        /// <summary>
        /// Takes the service's items as the source. When they are empty, the template depends on
        /// sign-in state and on whether the fine-tuning switch is enabled but unchecked.
        /// </summary>
        private void PrepareItems()
        {
            FilteredROSItems = _TimelineCloudServices.ROSItems;
            if (FilteredROSItems?.Any() == true)
            {
                return;
            }

            if (_IsUserSignedIn)
            {
                if (RemoteFineTuningToggleSwitch.ToggleSwitch.IsEnabled && RemoteFineTuningToggleSwitch.ToggleSwitch.IsChecked == false)
                {
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.CloudServicesDisabled;
                }
                else
                {
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.EmptyData;
                }
            }
            else
            {
                TimeLineFallBackMode = TimeLineFallBackTemplateMode.SignInRequired;
            }
        }

        /// <summary>
        /// Always clears the items first, and a signed-out user always gets SignInRequired.
        /// BusyLoading returns early, without raising DataSourceChanged again or updating the
        /// controls. Completed and CloudServicesDisabled skip the control update. Every other
        /// status, including any without a case, disables both services through UpdateControls.
        /// </summary>
        private async Task DisplayResponseState(CloudResponseStatus status)
        {
            bool updateControls = true;
            ClearItems();

            if (!_IsUserSignedIn)
            {
                status = CloudResponseStatus.SignInRequired;
            }

            switch (status)
            {
                case CloudResponseStatus.BusyLoading:
                    DataSourceChanged?.Invoke(this, EventArgs.Empty);

                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.Loading;
                    return; // Skip UI notification

                case CloudResponseStatus.Completed:
                    PrepareItems();

                    updateControls = false;
                    break;

                case CloudResponseStatus.Failed:
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.EmptyData;
                    break;

                case CloudResponseStatus.CloudServicesDown:
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.CloudServicesDown;
                    break;
                case CloudResponseStatus.SignInRequired:
                    if (_IsCloudDisabled)
                    {
                        TimeLineFallBackMode = TimeLineFallBackTemplateMode.CloudServicesDown;
                    }
                    else
                    {
                        // A fresh internet probe separates having no connection from simply
                        // needing to sign in, so the right template is shown.
                        var noConnection = await Task.Run(async () => {
                            return !(await InternetConnectionHelper.HasInternetConnection());
                        }).ConfigureAwait(true);
                        if (noConnection)
                        {
                            TimeLineFallBackMode = TimeLineFallBackTemplateMode.NoInternetConnection;
                        }
                        else
                        {
                            TimeLineFallBackMode = TimeLineFallBackTemplateMode.SignInRequired;
                        }
                    }
                    break;

                case CloudResponseStatus.CloudServicesDisabled:
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.CloudServicesDisabled;
                    updateControls = false;
                    break;

                case CloudResponseStatus.NoInternetConnection:
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.NoInternetConnection;
                    break;

                case CloudResponseStatus.ProductROSDisabled:
                    TimeLineFallBackMode = TimeLineFallBackTemplateMode.ProductROSDisabled;
                    break;
            }

            // The tree is notified on the UI thread, because this method can resume on a pool
            // thread after awaits with ConfigureAwait(false).
            RunOnUIThread(() =>
           {
               DataSourceChanged?.Invoke(this, EventArgs.Empty);
           });

            if (updateControls)
            {
                await UpdateControls(isRftEnabled: false, isRfuEnabled: false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs the action inline on the UI thread; otherwise it queues the action at the given
        /// priority, which defaults to Send.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
        #endregion

        #region INavigationAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RegionContext != null)
            {
                RegionContext.IsDataLoggingOrTimeLine = true;
            }

            // A request id from navigation is taken only when none is pending, so an unconsumed id
            // is not overwritten.
            if (navigationContext != null && string.IsNullOrEmpty(_RsrId))
            {
                _RsrId = navigationContext.Parameters["RsrID"]?.ToString();
            }

            RaisePropertyChanged(nameof(IsTimeLineEnabled));
            // Refreshes only once Initialize's sign-in check has finished and the timeline is
            // enabled.
            if (IsTimeLineEnabled && IsInitialized)
            {
                RefreshItems().Await();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so region navigation reuses this instance instead of creating a new
            // view model.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        #region Constants

        /// <summary>
        /// Resource ids passed to GetString and the string manager for the labels, tooltips and
        /// dialog texts in this class.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string UserConsent = "9387";
            public const string TurnOnRemoteServices = "9388";
            public const string ThereIsNoDataAvailable = "9389";
            public const string GNCloudServiceDown = "9390";
            public const string NoInternetConnection = "9037";
            public const string YouMustTurnOnRemoteServices = "9391";
            public const string YouMustSignIn = "9392";
            public const string Loading = "9274";
            public const string CloseSession = "9393";
            public const string CloseSessionInfo = "9589";
            public const string ObsoleteSession = "9592";
            public const string ObsoleteSessionInfo = "9593";
            public const string LaunchSession = "9394";
            public const string LaunchSessionInfo = "9590";
            public const string SendPackage = "9395";
            public const string SendPackageInfo = "9591";
            public const string NotesToPatient = "9396";
            public const string ClosingReasonToSelf = "9397";
            public const string ClosingReasonToPatient = "9471";
            public const string OtherComments = "9398";
            public const string PatientMessage = "9399";
            public const string PatientSettings = "9400";
            public const string Questionnaire = "9337";
            public const string CloseRSRRequest = "9453";
            public const string ObsoleteSessionMessage = "9454";
            public const string SendRftSession = "9455";
            public const string ObsoleteRFT = "9456";
            public const string Cancel = "2190";
            public const string Yes = "843";
            public const string No = "841";
            public const string RightEar = "7569";
            public const string LeftEar = "7570";
            public const string ErrorLoadingRSR = "9460";
            public const string LaunchingSession = "9461";
            public const string OK = "2197";
            public const string Actions = "9516";
            public const string LoadFittingWarningMessage = "9701";
            public const string LoadingFittingFailed = "9702";
            public const string LoadingDifferentPowerLevel = "9827";
            public const string CurrentVersion = "9712";
            public const string AttemptedVersion = "9713";
            public const string Right = "9714";
            public const string Left = "9715";
            public const string CollapseAll = "9716";
            public const string ExpandAll = "9717";
            public const string Refresh = "9718";
            public const string Filter = "9719";
            public const string Off = "5386";
            public const string On = "5302";
            public const string RemoteService = "9519";
            public const string RemoteServiceInfo = "9585";
            public const string LiveAssist = "10511";
            public const string LiveAssistInfo = "10512";
            public const string LiveAssistAutoRemInfo = "10513";
            public const string LiveAssistAccessExpired = "10398";
            public const string LiveAssistAccessUndefined = "10399";
            public const string LiveAssistAccessRevoked = "10400";
            public const string LiveAssistDisabledInfo = "10514";
            public const string LiveAssistVADisabledInfo = "10515";
            public const string Action = "9767";
            public const string ActionBy = "9768";
            public const string Date = "3433";
            public const string Time = "3282";
            public const string ROSDisabledForProduct = "9940";
            public const string Please_Wait = "9957";
            public const string Feedback = "9957";
            public const string FeedbackFromPatient = "10022";
            public const string FineTunedRatings = "10023";
            public const string CompareRatings = "10024";
            public const string LiveAssistActionsDisabled = "10655";
            public const string ReadOnly = "10661";
            public const string ConsentStatusLabel = "11239";
            public const string RftOnOffStatusLabel = "11302";
            public const string LiveAssistOnOffStatusLabel = "11303";
            public const string StatusRequired = "11373 ";
            public const string StatusAccepted = "11374";
            public const string StatusUpdateRequired = "11375";
            public const string StatusExpired = "11376";
            public const string StatusRejected = "11377";
            public const string StatusWithdrawn = "11378";
            public const string StatusRenewed = "11379";
        }
        #endregion
    }

}
