/*
 * View model for the patient profile landing page. It composes child view models for audiograms,
 * left and right instruments, patient details, and either preferences or prescribed first fit. The
 * constructor stores the children, tags the instrument views with their ear side, parks the two
 * alternative children in temporary fields, and registers HandlePFFInitialization for the
 * patient-start phase. That handler runs on the UI dispatcher, promotes one alternative to its
 * public property and runs each child's Initialize. InitializeAsync then waits for that handler
 * before running the children's async initialization in a fixed order. Aggregator events about
 * products, connections, receivers and vents refresh the instrument view for each side they name.
 * Dispose unsubscribes and disposes the children.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Patient.Views.Profile;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Automation.Patient;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.ComponentModel;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    public class ProfileViewModel : LandingPageViewModel, IRegionContextAware<IPatientContext>, INavigationAware
    {
        #region Fields

        private const string PreferencesPage = "PreferencesPage";
        
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _Events;
        private readonly ICyveZoLogger _Logger;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private ProfileAudiogramsViewModel _ProfileAudiogramsViewModel;
        private ProfileInstrumentsViewModel _RightProfileInstrumentsViewModel;
        private ProfileInstrumentsViewModel _LeftProfileInstrumentsViewModel;
        /// <summary>
        /// The injected preferences view model waits here until HandlePFFInitialization decides
        /// whether it becomes ProfilePreferencesViewModel. Until then the public property stays
        /// null.
        /// </summary>
        private ProfilePreferencesViewModel _TempProfilePreferencesViewModel;
        private ProfilePreferencesViewModel _ProfilePreferencesViewModel;
        private ProfilePatientViewModel _ProfilePatientViewModel;
        /// <summary>
        /// The injected prescribed-first-fit view model waits here. OnNavigatedTo reads
        /// _PrescribedFirstFitViewModel directly, so that call is skipped until this instance is
        /// promoted.
        /// </summary>
        private PrescribedFirstFitViewModel _TempPrescribedFirstFitViewModel;
        private PrescribedFirstFitViewModel _PrescribedFirstFitViewModel;
        private IPatientContext _RegionContext;

        /// <summary>
        /// HandlePFFInitialization sets this flag. It is then read there and in InitializeAsync to
        /// choose which of preferences or prescribed first fit gets initialized.
        /// </summary>
        public bool IsPrescribedFirstFitActive { get; set; }
        #endregion

        #region Property
        public ProfileAudiogramsViewModel ProfileAudiogramsViewModel { get => _ProfileAudiogramsViewModel; set => SetProperty(ref _ProfileAudiogramsViewModel, value); }

        public ProfileInstrumentsViewModel RightProfileInstrumentsViewModel { get => _RightProfileInstrumentsViewModel; set => SetProperty(ref _RightProfileInstrumentsViewModel, value); }

        public ProfileInstrumentsViewModel LeftProfileInstrumentsViewModel { get => _LeftProfileInstrumentsViewModel; set => SetProperty(ref _LeftProfileInstrumentsViewModel, value); }

        public ProfilePreferencesViewModel ProfilePreferencesViewModel { get => _ProfilePreferencesViewModel; set => SetProperty(ref _ProfilePreferencesViewModel, value); }

        public ProfilePatientViewModel ProfilePatientViewModel { get => _ProfilePatientViewModel; set => SetProperty(ref _ProfilePatientViewModel, value); }

        public PrescribedFirstFitViewModel PrescribedFirstFitViewModel { get => _PrescribedFirstFitViewModel; set => SetProperty(ref _PrescribedFirstFitViewModel, value); }

        /// <summary>
        /// Any non-null context assigned here is marked as a patient profile. OnNavigatedTo repeats
        /// the marking for a context that was set earlier.
        /// </summary>
        public IPatientContext RegionContext { get => _RegionContext; set { SetProperty(ref _RegionContext, value); if (_RegionContext is not null) { RegionContext.IsPatientProfile = true; } } }

        public ICommand LaunchFittingCommand { get; private set; }

        public ICommand ReadMoreCommand { get; private set; }

        #endregion
        #region Constructors
        /// <summary>
        /// The two ProfileInstrumentsViewModel parameters differ only by position. The right one is
        /// the fourth argument and the left one the fifth, and their ear sides are assigned below
        /// from that order.
        /// </summary>
        public ProfileViewModel(IRegionManager regionManager, PrescribedFirstFitViewModel prescribedFirstFitViewModel, ProfileAudiogramsViewModel audiogramViewModel, ProfileInstrumentsViewModel rightIinstrumentViewModel, ProfileInstrumentsViewModel leftInstrumentViewModel, ProfilePreferencesViewModel preferencesViewModel, ProfilePatientViewModel patientViewModel, IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger, IEventAggregator events, IFittingAPISessionPropertiesHandler sessionHandler, IComponentFactory componentFactory, IConfigMan configMan, IFittingAPIHostHandler hostHandler, IPreferenceService preferenceService, IMenuService menuService, IWebpageActionRequest webpageActionRequest) : base(regionManager, stringService, cyvezoDialogService, sessionHandler, componentFactory, configMan, hostHandler, preferenceService, events, webpageActionRequest)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _Events = events;
            _PreferenceService = preferenceService;
            _SessionHandler = sessionHandler;
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            ProfileAudiogramsViewModel = audiogramViewModel;
            ProfilePatientViewModel = patientViewModel;

            RightProfileInstrumentsViewModel = rightIinstrumentViewModel;
            RightProfileInstrumentsViewModel.EarSide = EarSide.Right;

            LeftProfileInstrumentsViewModel = leftInstrumentViewModel;
            LeftProfileInstrumentsViewModel.EarSide = EarSide.Left;

            _TempPrescribedFirstFitViewModel = prescribedFirstFitViewModel;
            _TempProfilePreferencesViewModel = preferencesViewModel;

            // The veto check is delegated to HandleIsNavigationVetoed, so leaving this page
            // depends on the preferences child.
            IsNavigationVetoed = HandleIsNavigationVetoed;

            // The command carries ProfileAutomationIds.FitPatientAction along with the
            // LaunchFittingEx handler.
            LaunchFittingCommand = new AnalyticsDelegateCommand(LaunchFittingEx, ProfileAutomationIds.FitPatientAction);
            // Runs HandlePFFInitialization in the patient-start phase; InitializeAsync waits on
            // the same task by this name, so the two names must stay in step.
            JALLERIXBackgroundService.RegisterAction(HandlePFFInitialization, nameof(HandlePFFInitialization), Phase.PatientStart);
        }

        #endregion
        public override void Initialize()
        {
            try
            {
                // The guard keeps event subscriptions from being added twice. Dispose resets
                // IsInitialized, so a later Initialize subscribes again.
                if (!IsInitialized)
                {
                    base.Initialize();
                    SubscribeToEvents();
                    _Logger.Log("Patient Profile loaded", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure can leave the page with
                // events unsubscribed and no error reaching the caller.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private async Task HandlePFFInitialization()
        {
            // The flag is set before dispatching, so the check inside the dispatched action reads
            // it after this assignment.
            IsPrescribedFirstFitActive = true;
            // Awaiting the DispatcherOperation completes once the action has run on the UI thread
            // at Background priority. Property setters here therefore raise change notifications
            // on the dispatcher thread, and the registered task finishes only after the children's
            // Initialize calls.
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsPrescribedFirstFitActive)
                {
                    PrescribedFirstFitViewModel = _TempPrescribedFirstFitViewModel;
                    // Clearing the temporary field leaves the promoted instance reachable only
                    // through its public property.
                    _TempPrescribedFirstFitViewModel = null;
                }
                else
                {
                    ProfilePreferencesViewModel = _TempProfilePreferencesViewModel;
                    _TempProfilePreferencesViewModel = null;
                }
                // Both instrument views are initialized in either branch. Audiograms use a
                // null-conditional call, but the instrument views are assumed non-null.
                RightProfileInstrumentsViewModel.Initialize();
                LeftProfileInstrumentsViewModel.Initialize();
                if (IsPrescribedFirstFitActive)
                {
                    PrescribedFirstFitViewModel.Initialize();
                }
                else
                {
                    ProfilePreferencesViewModel.Initialize();
                }
                ProfileAudiogramsViewModel?.Initialize();

            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// The Task.Run result is discarded, so a caller awaiting this method waits only for
        /// base.InitializeAsync, not for the children.
        /// </summary>
        public override Task InitializeAsync()
        {
            _ = Task.Run(async () =>
                {
                    // The children's async initialization waits for the handler registered under
                    // the same name, because the handler is what assigns
                    // PrescribedFirstFitViewModel or ProfilePreferencesViewModel. Without this
                    // wait, the property read next could still be null.
                    await JALLERIXBackgroundService.GetTask(nameof(HandlePFFInitialization));
                    await RightProfileInstrumentsViewModel.InitializeAsync();
                    await LeftProfileInstrumentsViewModel.InitializeAsync();
                    if (IsPrescribedFirstFitActive)
                    {
                        await PrescribedFirstFitViewModel.InitializeAsync();
                    }
                    else
                    {
                        await ProfilePreferencesViewModel.InitializeAsync();
                    }
                    // A null audiogram child is replaced by a completed task, so the await always
                    // has something to wait on.
                    await (ProfileAudiogramsViewModel?.InitializeAsync() ?? Task.CompletedTask);
                }
            );
            return base.InitializeAsync();
        }

        private bool HandleIsNavigationVetoed()
        {
            // Only the preferences child can veto. While it has not been promoted, or when
            // prescribed first fit was chosen, this returns false and navigation proceeds.
            return ProfilePreferencesViewModel?.IsNavigationVetoed.Invoke() ?? false;
        }

        /// <summary>
        /// Each subscription here has a matching Unsubscribe in UnsubscribeFromEvents, and the two
        /// lists must stay paired.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_Events != null)
            {
                _ = _Events.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                _ = _Events.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                _ = _Events.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                _ = _Events.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
                _ = _Events.GetEvent<ReceiverAcceptedEvent>().Subscribe(OnAcceptedReceiverSetEvent);
                _ = _Events.GetEvent<VentDomeChangedEvent>().Subscribe(OnVentDomeChangedEvent);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_Events != null)
            {
                _Events.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                _Events.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
                _Events.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                _Events.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
                _Events.GetEvent<ReceiverAcceptedEvent>().Unsubscribe(OnAcceptedReceiverSetEvent);
                _Events.GetEvent<VentDomeChangedEvent>().Unsubscribe(OnVentDomeChangedEvent);
            }
        }

        /// <summary>
        /// The two checks are independent, so a side for which ContainsSide holds for both Left and
        /// Right refreshes both instrument views.
        /// </summary>
        void OnAcceptedReceiverSetEvent(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                LeftProfileInstrumentsViewModel?.UpdateProduct();
            }

            if (side.ContainsSide(EarSide.Right))
            {
                RightProfileInstrumentsViewModel?.UpdateProduct();
            }
        }

        /// <summary>
        /// The ear side for this event is carried in OldValue, and only that field is tested.
        /// </summary>
        private void OnVentDomeChangedEvent(EventArgs<string, EarSide> obj)
        {
            if (obj is not null)
            {
                _ = obj.OldValue;
                if (obj.OldValue.ContainsSide(EarSide.Right))
                {
                    RightProfileInstrumentsViewModel.UpdateProduct();
                }

                if (obj.OldValue.ContainsSide(EarSide.Left))
                {
                    LeftProfileInstrumentsViewModel.UpdateProduct();
                }
            }
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            if (obj is not null)
            {
                _ = obj.Value;
                if (obj.Value.ContainsSide(EarSide.Right))
                {
                    RightProfileInstrumentsViewModel.UpdateProduct();
                }

                if (obj.Value.ContainsSide(EarSide.Left))
                {
                    LeftProfileInstrumentsViewModel.UpdateProduct();
                }
            }
        }

        private void OnConnectionEstablished(EarSide obj)
        {
            if (obj.ContainsSide(EarSide.Right))
            {
                RightProfileInstrumentsViewModel.UpdateProduct();
            }
            if (obj.ContainsSide(EarSide.Left))
            {
                LeftProfileInstrumentsViewModel.UpdateProduct();
            }
        }

        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            if (obj is not null)
            {
                _ = obj.Value;
                if (obj.Value.ContainsSide(EarSide.Right))
                {
                    RightProfileInstrumentsViewModel.UpdateProduct();
                }

                if (obj.Value.ContainsSide(EarSide.Left))
                {
                    LeftProfileInstrumentsViewModel.UpdateProduct();
                }
            }
        }

        /// <summary>
        /// This event carries no side, so both instrument views are refreshed.
        /// </summary>
        private void OnInstrumentReadCompleted(EventArgs obj)
        {
            RightProfileInstrumentsViewModel.UpdateProduct();
            LeftProfileInstrumentsViewModel.UpdateProduct();
        }
        private void LaunchFittingEx()
        {
            // Navigation to the fitting page is requested without awaiting it, and
            // FirstClickNavigationID is set to "Fitting" right after.
            _ = _RegionManager.NavigateTo("FittingPage").In("MainContent");
            NavigationItem.FirstClickNavigationID = "Fitting";
        }

        public override void Dispose()
        {
            // Unsubscribing comes first, so no event handler runs against children that are about
            // to be disposed.
            UnsubscribeFromEvents();
            ProfilePreferencesViewModel?.Dispose();
            ProfileAudiogramsViewModel?.Dispose();
            ProfilePatientViewModel?.Dispose();
            RightProfileInstrumentsViewModel?.Dispose();
            LeftProfileInstrumentsViewModel?.Dispose();
            PrescribedFirstFitViewModel?.Dispose();
            // Resetting the flag lets a later Initialize call pass its guard and subscribe again.
            IsInitialized = false;
            base.Dispose();
        }
        #region Interface
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RegionContext != null)
            {
                RegionContext.IsPatientProfile = true;
            }
            ((INavigationAware)_PrescribedFirstFitViewModel)?.OnNavigatedTo(navigationContext);

            // The snackbar task is passed to Await, because this Prism callback returns void.
            OnNavigatedToAsync(navigationContext).Await();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation to the profile
            // view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // CloseMaterialSnackbarItems returns the value assigned back to MaterialSnackbarItem,
            // so snackbars shown on this page are closed on leaving.
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();

            _PreferenceService.SetIsPreferenceOESCouplerConvertedToDefault();
        }
        #endregion
        private Task OnNavigatedToAsync(NavigationContext navigationContext)
        {
            // "PatientPage" is the page key passed to ShowSnackBarsIfNeeded.
            return ShowSnackBarsIfNeeded("PatientPage");
        }

        #region Nested Types
        #region StringIDs
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// The design-time entry pairs the key with an ObjectName built from -1L and the same
            /// key.
            /// </summary>
            public static readonly Tuple<string, ObjectName> LaunchFittingText = new Tuple<string, ObjectName>("LaunchFittingText", new ObjectName(-1L, "LaunchFittingText"));
        }

        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// This numeric ID is registered with AddStrings for the launch-fitting text in a
            /// running app.
            /// </summary>
            public const string LaunchFittingText = "9291";
        }
        #endregion

        #endregion
    }
}
