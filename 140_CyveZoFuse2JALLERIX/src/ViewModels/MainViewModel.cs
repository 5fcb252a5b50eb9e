/*
 * Keeps the main view's sidebar open or closed state in step with the "SidebarState" preference.
 * Initialize subscribes to the open, close and shutdown events, and InitializeAsync then reads the
 * preference into IsSidebarOpen. Open and close events set the flag directly, and any shutdown
 * request other than Declined writes the flag back to the preference. Dispose removes the three
 * subscriptions before the base cleanup runs.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.JALLERIX.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    public class MainViewModel : BaseViewModel {
        private ICyveZoLogger _Logger;
        private IEventAggregator _EventAggregator;
        private ISystemStateService _SystemStateService;
        private IPreferenceService _PreferenceService;

        /// <summary>
        /// Arguments are stored without null checks. The preference methods tolerate a null service
        /// through null-conditional calls, and a null aggregator only skips subscribing.
        /// </summary>
        public MainViewModel(IEventAggregator eventAggregator, ICyveZoLogger logger, ISystemStateService systemStateService, StringService.Interfaces.IStringServiceManager stringServiceManager, IPreferenceService preferenceService) : base(stringServiceManager, null) {
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _SystemStateService = systemStateService;
            _PreferenceService = preferenceService;
        }

        public override void Initialize() {
            base.Initialize();

            SubscribeToEvents();

            IsInitialized = true;
        }

        /// <summary>
        /// Loads the sidebar state after the base async initialization. The load itself finishes
        /// synchronously.
        /// </summary>
        public override async Task InitializeAsync() {
            await base.InitializeAsync();
            await SetSidebarFromPreference();
        }

        private void SubscribeToEvents() {


            if (_EventAggregator is not null) {
                _EventAggregator.GetEvent<OpenSidePanelEvent>().Subscribe(OpenSidePanel);
                _EventAggregator.GetEvent<CloseSidePanelEvent>().Subscribe(CloseSidePanel);
                _EventAggregator.GetEvent<ShuttingDownEvent>().Subscribe(OnShutDowRequested);
            }
        }

        private void UnsubscribeFromEvents() {
            if (_EventAggregator is not null) {
                _EventAggregator.GetEvent<OpenSidePanelEvent>().Unsubscribe(OpenSidePanel);
                _EventAggregator.GetEvent<CloseSidePanelEvent>().Unsubscribe(CloseSidePanel);
                _EventAggregator.GetEvent<ShuttingDownEvent>().Unsubscribe(OnShutDowRequested);
            }
        }

        /// <summary>
        /// The args are ignored because the event itself is the signal; CloseSidePanel works the
        /// same way.
        /// </summary>
        private void OpenSidePanel(EventArgs args) {
            IsSidebarOpen = true;
        }

        private void CloseSidePanel(EventArgs args) {
            IsSidebarOpen = false;
        }


        /// <summary>
        /// Sets the side bar to be open or closed depending the the preference. 
        /// 1 means open, 0 closed.
        /// </summary>
        /// <returns></returns>
        private Task SetSidebarFromPreference() {
            // A null service and a missing preference both leave pref null, and both fall back to
            // open. Otherwise the stored value is read as a bool.
            var pref = _PreferenceService?.GetPreference("SidebarState");
            if (pref == null) {
                //Stop exception when there is no version of the DB that has this.
                IsSidebarOpen = true;
            }
            else {
                IsSidebarOpen = _PreferenceService.GetValue<bool>("SidebarState");
            }
            // All the work is synchronous, so a completed task is returned to fit the awaited call
            // in InitializeAsync.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the sidebar state to the preferences.
        /// 1 means open, 0 closed.
        /// </summary>
        private void SetPreferenceFromSidebar() {
            var pref = _PreferenceService?.GetPreference("SidebarState");
            // With no stored preference nothing is written, so the current state is dropped. An
            // open sidebar becomes "1" and a closed one "0".
            if (pref != null) {
                pref.Value = IsSidebarOpen ? "1" : "0";
            }
        }


        public bool IsSidebarOpen {
            get => _IsSidebarOpen;
            set {
                SetProperty(ref _IsSidebarOpen, value);
            }
        }
        /// <summary>
        /// Defaults to open, matching the fallback in SetSidebarFromPreference.
        /// </summary>
        private bool _IsSidebarOpen = true;

        private void OnShutDowRequested(ShutDownRequest e) {
            // The panel state is saved on every shutdown request except a declined one.
            if (e != ShutDownRequest.Declined) {
                SetPreferenceFromSidebar();
            }
        }

        public override void Dispose() {
            // Unsubscribing before base.Dispose stops open, close and shutdown events from
            // reaching this instance during teardown.
            UnsubscribeFromEvents();
            base.Dispose();
        }
    }
}
