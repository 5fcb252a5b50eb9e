/*
 * View model for the patient page. It builds the patient navigation tabs, attaches a
 * PatientContext to the "PatientMainContent" region, and reacts to connection, product, host-load,
 * instrument-read and read-status events by enabling or disabling the InSitu and Assist tabs.
 * After InitializeAsync, three background actions run in Phase3: one refreshes cloud firmware
 * support, one checks teleaudiology status, and one sets up cloud services, which may remove the
 * Assist tab. Saving is gated by cloud firmware support and writes to both the database and the
 * instrument. Dispose undoes the event subscriptions and clears the cloud session.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Patient;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unity;
using Prism.Modularity;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.Patient.ViewModels
{

    public class PatientPageViewModel : BaseViewModel, IConfirmNavigationRequest, INavigationAware
    {
        #region  private field 
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIHostHandler _HostHandler;
        /// <summary>
        /// Navigation service that supplies the "Patient" tab list and looks up single tabs by ID.
        /// </summary>
        private readonly ISyneNia _SyneNia;
        private readonly ISaveInvoker _SaveInvoker;
        private readonly IUnityContainer _Container;
        private readonly IModuleCatalog _ModuleCatalog;
        #endregion

        #region  public property 
        /// <summary>
        /// The context shared with the PatientMainContent region. A context already on the region
        /// is reused; otherwise a new one is created and stored on the region.
        /// </summary>
        private PatientContext _RegionContext;
        public PatientContext RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }

        /// <summary>
        /// The tabs of the page. The InSitu item's IsEnabled is toggled here, and the Assist item
        /// is removed when cloud services are off.
        /// </summary>
        private ObservableCollection<NavigationItem> _NavigationItems;
        public ObservableCollection<NavigationItem> NavigationItems
        {
            get { return _NavigationItems; }
            set { SetProperty(ref _NavigationItems, value); }
        }

        private bool _IsOpen;
        public bool IsOpen
        {
            get { return _IsOpen; }
            set { SetProperty(ref _IsOpen, value); }
        }

        private bool _CanNavigate;
        public bool CanNavigate
        {
            get { return _CanNavigate; }
            set { SetProperty(ref _CanNavigate, value); }
        }
        #endregion

        #region Commamd
        /// <summary>
        /// Set in the constructor as an AutoCanExecuteCommandWrapper over an analytics command. Its
        /// parameter is an optional continuation callback.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        public ICommand LaunchFittingCommand { get; private set; }
        #endregion
        /// <summary>
        /// Written by HandleCloudServices on a pool thread. It is true when the RFT service or live
        /// assist is enabled, and stays false until that action runs.
        /// </summary>
        private bool _IsCloudServiceEnabled;
        /// <summary>
        /// Resolved only when cloud services are enabled. While it is null, CheckCloudStatusAsync
        /// completes at once and Dispose skips ClearSession.
        /// </summary>
        private ITimelineCloudServices _TimelineCloudService;
        /// <summary>
        /// The "Assist" item found after cloud setup. When its Data is a ToastItemViewModel, that
        /// object receives the notification counts.
        /// </summary>
        private NavigationItem _TimelineNavigationItem;
        private IConfigMan _ConfigMan;
        private IPreferenceService _PreferenceService;

        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get { return _CloudMajorFirmwareVersionNotSupportedToolTip; }
            set { SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value, nameof(CloudMajorFirmwareVersionNotSupportedToolTip)); }
        }
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
        /// <summary>
        /// Stays false until RefreshCloudMajorFirmwareVersion runs. The tooltip is rebuilt only
        /// while this is false.
        /// </summary>
        public bool IsCloudMajorFirmwareVersionSupported
        {
            get { return _IsCloudMajorFirmwareVersionSupported; }
            set { SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value, nameof(IsCloudMajorFirmwareVersionSupported)); }
        }
        private bool _IsCloudMajorFirmwareVersionSupported;
        #region Constructor
        /// <summary>
        /// Apart from the region manager, the module catalog and the save invoker, every service is
        /// resolved from the container. The preference service is taken from the config manager.
        /// </summary>
        public PatientPageViewModel(IUnityContainer container,
            IRegionManager regionManager,
            IStringServiceManager  stringService,
            ICyveZoDialogService cyvezoDialogService,
            IModuleCatalog moduleCatalog,
            ISaveInvoker saveInvoker)
            : base(stringService, cyvezoDialogService)
        {
            _CanNavigate = true;
            _RegionManager = regionManager;
            _EventAggregator = container?.Resolve<IEventAggregator>();
            _SessionProperties = container?.Resolve<IFittingAPISessionPropertiesHandler>();
            _HostHandler = container?.Resolve<IFittingAPIHostHandler>();
            _SyneNia = container?.Resolve<ISyneNia>();
            _ConfigMan = container?.Resolve<IConfigMan>();
            _PreferenceService = _ConfigMan?.PreferenceServiceNew;
            _SaveInvoker = saveInvoker;
            _Container = container;
            _ModuleCatalog = moduleCatalog;

            // The items are copied into a new collection, so removing an item later leaves the
            // service's source list untouched.
            NavigationItems = new ObservableCollection<NavigationItem>(_SyneNia.GetNavigationItems("Patient"));
            SetRegionContext();
            // OnROSReadStatusChanged is not subscribed here. HandleCloudServices adds it later,
            // and only when cloud services are on.
            _EventAggregator?.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
            _EventAggregator?.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnection);
            _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);

            // Context Actions
            SaveCommand = new AutoCanExecuteCommandWrapper(new AnalyticsDelegateCommand<Action<bool>>(p => SaveCommandEx(p).Await(),
                CanSaveCommandEx, ProfileAutomationIds.SaveAction));

            // Analytics command tagged with the FitPatientAction automation ID.
            LaunchFittingCommand = new AnalyticsDelegateCommand(LaunchFittingEx, ProfileAutomationIds.FitPatientAction);

        }

        #endregion
        #region Override

        /// <summary>
        /// Runs once until Dispose resets IsInitialized. InSitu stays disabled when no side is
        /// connected or one side is simulated; otherwise the connected products decide.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));

                if ((_SessionProperties.GetConnectedSide() == EarSide.None) || (_SessionProperties.IsOneSideConnectedOneSideSimulated()))
                {
                    UpdateInSituEnableFlag(false);
                }
                else
                {
                    VerifyIfHiSupportsInSitu();
                }

                IsInitialized = true;
            }
        }

        public override async Task InitializeAsync()
        {
            // Repeated because the constructor call does nothing if the region was not yet
            // registered then.
            SetRegionContext();

            await base.InitializeAsync().ConfigureAwait(true);

            // The actions are only queued with the background service for Phase3; none of them
            // runs inside this method.
            JALLERIXBackgroundService.RegisterAction(RefreshCloudMajorFirmwareVersion, nameof(RefreshCloudMajorFirmwareVersion), Phase.Phase3);
            JALLERIXBackgroundService.RegisterAction(CheckCloudStatusAsync, nameof(CheckCloudStatusAsync), Phase.Phase3);
            JALLERIXBackgroundService.RegisterAction(HandleCloudServices, nameof(CheckCloudStatusAsync), Phase.Phase3);
        }
        /// <summary>
        /// Runs on the thread pool and first waits for the "InitializeCloudEndpoints" background
        /// task. Only when cloud services are enabled does it subscribe the timeline read-status
        /// handler and open a timeline session. HandleTimelineNavigationAvailability runs in both
        /// cases.
        /// </summary>
        private Task HandleCloudServices()
        {
            return Task.Run(async () =>
            {
                await JALLERIXBackgroundService.GetTask("InitializeCloudEndpoints");
                _IsCloudServiceEnabled = (_SessionProperties?.IsRftServiceEnabled() ?? false) || (_ConfigMan?.IsLiveAssistEnabled() ?? false);
                if (_IsCloudServiceEnabled)
                {
                    _EventAggregator?.GetEvent<ReadStatusChangedEvent>().Subscribe(OnROSReadStatusChanged);

                    _TimelineCloudService = _Container.Resolve<ITimelineCloudServices>();
                    _TimelineCloudService?.InitializeSession();

                }
                HandleTimelineNavigationAvailability();
            });
        }
        /// <summary>
        /// Marshalled to the UI dispatcher because it is called from a pool thread. With cloud off,
        /// the Assist item is removed. With cloud on and a service resolved, the service's current
        /// NotificationCount is pushed to the toast, as if a read-status event had arrived with
        /// Item3 false.
        /// </summary>
        private void HandleTimelineNavigationAvailability()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _TimelineNavigationItem = NavigationItems?.FirstOrDefault(x => x.NavigationID == "Assist");
                if (_TimelineNavigationItem is not null && !_IsCloudServiceEnabled)
                {
                    NavigationItems?.Remove(_TimelineNavigationItem);
                }
                else if (_TimelineCloudService != null)
                {
                    OnROSReadStatusChanged(new Tuple<object, int?, bool>(_TimelineCloudService, _TimelineCloudService.NotificationCount, false));
                }
            });
        }

        /// <summary>
        /// Completes at once when no timeline service has been resolved.
        /// </summary>
        private Task CheckCloudStatusAsync()
        {
            return _TimelineCloudService?.CheckTeleaudiologyStatusAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes firmware support only for events that carry a count in Item2 and have Item3
        /// true. The refresh task is run through Await.
        /// </summary>
        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            if(args != null)
            {
                if((args.Item2.HasValue) && args.Item3)
                {
                    RefreshCloudMajorFirmwareVersion().Await();
                }                
            }
        }

        /// <summary>
        /// Returns false when the session properties are missing.
        /// </summary>
        private bool IsCloudSession()
        {
            return _SessionProperties?.CanSaveFittingToCloud() ?? false;
        }

        private bool IsUserSignedIn => _SessionProperties?.IsUserSignedIn ?? false;

        private async Task RefreshCloudMajorFirmwareVersion()
        {
            // Cloud versions are stored in the session first, so the support check and the tooltip
            // below work from the cloud data.
            await SetCloudHIFirmwareVersionsAsync();
            IsCloudMajorFirmwareVersionSupported = _SessionProperties.IsCloudMajorFirmwareVersionSupported();
            SetCloudMajorFirmwareVersionNotSupportedTooltip();
        }
        /// <summary>
        /// Changes the tooltip only while firmware is unsupported. For one ear, it joins the info
        /// text, two line breaks, the "new" label with the higher of the cloud and device versions,
        /// a line break, and the "current" label with the lower one, each version after a space.
        /// Example: cloud 3.1 and device 2.4 give new 3.1 and current 2.4. For both ears it shows
        /// only the info text. In other cases the previous tooltip is kept.
        /// </summary>
        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {

            if (!IsCloudMajorFirmwareVersionSupported)
            {
                EarSide cloudMajorFirmwareVersionNotSupportedSide = _SessionProperties.GetCloudMajorFirmwareVersionNotSupportedSide();
                if (cloudMajorFirmwareVersionNotSupportedSide.IsMonaural())
                {
                    Version cloudHIFirmwareVersion = cloudMajorFirmwareVersionNotSupportedSide == EarSide.Left ? 
                        _SessionProperties.LeftCloudHIFirmwareVersion : _SessionProperties.RightCloudHIFirmwareVersion;
                    Version deviceFirmwareVersion=_SessionProperties.GetDeviceFirmwareVersion(cloudMajorFirmwareVersionNotSupportedSide);
                    var seperator = " ";
                    var newLine = Environment.NewLine;
                    CloudMajorFirmwareVersionNotSupportedToolTip =
                        GetString(GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo), newLine, newLine,
                        GetString(RunTimeStringIDs.NewFirmwareVersion), seperator, new ObjectName(-1, _SessionProperties.GetMaximumFirmwareVersion(cloudHIFirmwareVersion, deviceFirmwareVersion).ToString()), newLine,
                        GetString(RunTimeStringIDs.CurrentFirmwareVersion), seperator, new ObjectName(-1, _SessionProperties.GetMinimumFirmwareVersion(cloudHIFirmwareVersion, deviceFirmwareVersion).ToString()));
                }
                else if (cloudMajorFirmwareVersionNotSupportedSide.IsBinaural())
                {
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
                }
            }
        }


        /// <summary>
        /// Does nothing unless the session can save to the cloud and the user is signed in. It
        /// sends the last fitted instrument data to the remote firmware update service and stores
        /// the cloud data it returns in the session.
        /// </summary>
        public async Task SetCloudHIFirmwareVersionsAsync()
        {
            if (IsCloudSession() && IsUserSignedIn)
            {
                var hearingInstruments =  _SessionProperties.GetLastFittedHearingInstrumentDataModels(true);               
                var clouds = _Container.Resolve<ICloudServices>();
                var cloudHIData = await clouds.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(hearingInstruments);
                _SessionProperties.SetCloudHIFirmwareVersions(cloudHIData);
            }
        }

        /// <summary>
        /// Does nothing while the region is not registered, which leaves RegionContext null;
        /// OnNavigatedTo tries again in that case.
        /// </summary>
        private void SetRegionContext()
        {
            if (_RegionManager.Regions.ContainsRegionWithName("PatientMainContent"))
            {
                RegionContext = _RegionManager.Regions["PatientMainContent"].Context as PatientContext;
                if (RegionContext == null)
                {
                    RegionContext = new PatientContext();
                    _RegionManager.Regions["PatientMainContent"].Context = RegionContext;
                }
            }
        }

        /// <summary>
        /// Blank or whitespace targets are ignored. Any other target is treated as a relative URI.
        /// </summary>
        private void Navigate(string regionName, string target)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                return;
            }
            var uri = new Uri(target, UriKind.Relative);
            _RegionManager.RequestNavigate(regionName, uri);
        }
        #endregion

        #region Events handler
        /// <summary>
        /// Runs on the UI dispatcher. Events with a null Item1 are ignored. Otherwise the count in
        /// Item2, which may be null, becomes the Assist toast value.
        /// </summary>
        private void OnROSReadStatusChanged(Tuple<object, int?, bool> status)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (status?.Item1 != null)
                {
                    if (_TimelineNavigationItem?.Data is ToastItemViewModel toastItemViewModel)
                    {
                        toastItemViewModel.ToastNotification = status.Item2;
                    }
                }   
            });
        }

        /// <summary>
        /// Writes int.MinValue as the toast value while the status is BusyLoading; other statuses
        /// leave it unchanged.
        /// </summary>
        private void OnCloudStatusChanged(CloudResponseStatus status)
        {
            if (status == CloudResponseStatus.BusyLoading)
            {
                if (_TimelineNavigationItem?.Data is ToastItemViewModel toastItemViewModel)
                {
                    toastItemViewModel.ToastNotification = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Disables InSitu, returns PatientMainContent to ProfileView, then runs the Profile tab's
        /// navigate command again.
        /// </summary>
        private void OnConnectionLost(EarSide obj)
        {
            UpdateInSituEnableFlag(false);
            _RegionManager.NavigateTo("ProfileView").In("PatientMainContent");
            RefreshProfileTab();
        }
        /// <summary>
        /// Rechecks InSitu support for the newly connected products.
        /// </summary>
        private void OnConnection(EarSide obj)
        {
            VerifyIfHiSupportsInSitu();
        }

        /// <summary>
        /// Product activation, host load completion and instrument read completion all re-evaluate
        /// Assist availability in the same way.
        /// </summary>
        private void OnProductActivated(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> obj)
        {
            SetAssistAvailability();
        }
        private void OnHostLoadCompleted(System.EventArgs obj)
        {
            SetAssistAvailability();
        }

        private void OnInstrumentReadCompleted(System.EventArgs obj)
        {
            SetAssistAvailability();
        }
        #endregion

        #region Support methods
        /// <summary>
        /// With both sides connected, it is enough that either active product supports InSitu. With
        /// one side connected, that side's product must support it and the session must not be one
        /// side simulated. In every case the session must be modifiable. Example: both sides, left
        /// supports InSitu, right does not, and CanModifySession is true, so the tab is enabled.
        /// </summary>
        private void VerifyIfHiSupportsInSitu()
        {
            var connectedSide = _SessionProperties.GetConnectedSide();
            var enabled = connectedSide == EarSide.Both ?
                 ((_SessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore.IsInSituSupported ?? false) || (_SessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore.IsInSituSupported ?? false))
                 : (_SessionProperties.GetActiveProduct(connectedSide)?.ProductStore.IsInSituSupported ?? false) && !(_SessionProperties.IsOneSideConnectedOneSideSimulated());

            enabled = enabled && _SessionProperties.CanModifySession;

            UpdateInSituEnableFlag(enabled);
        }

        /// <summary>
        /// Does nothing when no item has the ID "InSitu".
        /// </summary>
        private void UpdateInSituEnableFlag(bool flag)
        {
            var item = NavigationItems.Where(n => n.NavigationID == "InSitu").FirstOrDefault();
            if (item != null)
            {
                item.IsEnabled = flag;
            }
        }

        /// <summary>
        /// Runs the navigate command again only when InSitu is both selected and enabled.
        /// </summary>
        private void RefreshInSituTab()
        {
            var nav = _SyneNia?.GetNavigationItem("InSitu");
            if (nav?.IsSelected == true && nav?.IsEnabled == true)
            {
                nav.NavigateCommand?.Execute(null);
            }
        }

        private void RefreshProfileTab()
        {
            var nav = _SyneNia?.GetNavigationItem("Profile");
            nav?.NavigateCommand?.Execute(null);
        }

        /// <summary>
        /// The tab is enabled when the products support RFT, or when the
        /// EnableTeleaudiologyWithoutRFT preference is absent or true. Example: the preference is
        /// present and false, and there is no RFT support, so the tab is disabled; if it was
        /// selected, Profile is selected and navigated to instead. An enabled tab gets an empty
        /// tooltip, and a disabled one gets the disabled-assist text.
        /// </summary>
        private void SetAssistAvailability()
        {
            var item = _SyneNia?.GetNavigationItem("Assist");          

            if (item != null)
            {               
                var preference = _PreferenceService.GetPreference("EnableTeleaudiologyWithoutRFT");
                var bValue = _PreferenceService.GetValue<bool>("EnableTeleaudiologyWithoutRFT");
                var hideTeleaudiologyTab = preference == null || (preference != null && bValue == true);                
                item.IsEnabled = _SessionProperties.IsRFTSupportedInProducts() || hideTeleaudiologyTab;
                if (!item.IsEnabled && item.IsSelected)
                {
                    var profile = _SyneNia.GetNavigationItem("Profile");
                    profile.IsSelected = true;
                    profile?.NavigateCommand?.Execute(null);
                }

                item.ToolTip = item.IsEnabled 
                    ? new ObjectName(-1, string.Empty) 
                    : GetString(RunTimeStringIDs.DisabledAssistToolTip);
            }
        }
        #endregion

        /// <summary>
        /// The callback receives true only after the save task completes. If the save throws, the
        /// callback is skipped.
        /// </summary>
        private async Task SaveCommandEx(Action<bool> continuationCallback = null)
        {
            await SaveSessionAndCalibrate();

            continuationCallback?.Invoke(true);
        }

        /// <summary>
        /// Ignores its parameter and asks the session directly whether the cloud firmware version
        /// is supported.
        /// </summary>
        private bool CanSaveCommandEx(Action<bool> continuationCallback = null)
        {
            return _SessionProperties.IsCloudMajorFirmwareVersionSupported();
        }

        /// <summary>
        /// A single save request covers both the database and the instrument.
        /// </summary>
        private Task SaveSessionAndCalibrate()
        {
            return _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.Instrument);
        }

        /// <summary>
        /// Switches the top-level MainContent region to FittingPage and records "Fitting" in the
        /// static NavigationItem.FirstClickNavigationID.
        /// </summary>
        private void LaunchFittingEx()
        {   
            _RegionManager.NavigateTo("FittingPage").In("MainContent");
            NavigationItem.FirstClickNavigationID = "Fitting";
        }
        #region INavigationAware Implementation
        /// <summary>
        /// The request is forwarded in turn to each active child view, or to its DataContext, that
        /// confirms navigation; the callback is called once, with false at the first refusal, else
        /// with true. With no region, no active views or none that confirm, navigation is allowed
        /// at once.
        /// </summary>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            _RegionManager.ConfirmActiveViewsNavigationInTurn("PatientMainContent", navigationContext, continuationCallback);
        }

        /// <summary>
        /// Runs each time the page is shown. InSitu is rechecked before RefreshInSituTab, so that
        /// the refresh sees the updated IsEnabled; Assist availability is then recomputed.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RegionContext == null)
            {
                SetRegionContext();
            }

            VerifyIfHiSupportsInSitu();
            RefreshInSituTab();
            SetAssistAvailability();
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to the page.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        #endregion

        /// <summary>
        /// Also unsubscribes OnROSReadStatusChanged, which is only subscribed when cloud services
        /// were on. It clears the timeline session if one was resolved, and resets IsInitialized so
        /// that Initialize would run again.
        /// </summary>
        public override void Dispose()
        {
            if(_EventAggregator is not null)
            {
                _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Unsubscribe(OnROSReadStatusChanged);
                _EventAggregator?.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
                _EventAggregator?.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnection);
                _EventAggregator.GetEvent<ReadStatusChangedEvent>()?.Unsubscribe(OnReadStatusChanged);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
            }
            _TimelineCloudService?.ClearSession();
            IsInitialized = false;
        }

        /// <summary>
        /// Numeric string-resource IDs, registered through AddStrings in Initialize and looked up
        /// with GetString.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Save = "2184";
            public const string LaunchFittingText = "9291";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
            public const string DisabledAssistToolTip = "9940";
        }
    }
}
