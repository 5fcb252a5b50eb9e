/*
 * Drives a chain of notification snackbars on a landing page, exposing the current item, its
 * timer, checkbox text and after-close command as bindable properties. ShowSnackBarsIfNeeded picks
 * either the coupler notice or the automated-preferences notice; closing the coupler notice leads
 * after a delay to the automated-preferences notice, and closing or skipping that one leads to the
 * RECD notice. Each step replaces MaterialSnackbarItem and sets SnackbarAfterCloseCommand to the
 * next step, or to null at the end. The RECD notice shows at most once per instance, and its
 * checkbox writes the do-not-show flag to the session handler. Initialize subscribes to snackbar
 * close requests and Dispose removes that subscription.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Theme;

using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse3.Automation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse2.Config;

namespace CyveZo.Fuse2.UICommon
{
    public partial class LandingPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Second argument of the AnalyticsDelegateCommand behind the preferences hyperlink.
        /// </summary>
        const string PreferencesPage = "PreferencesPage";
        /// <summary>
        /// String table ids loaded by AddStrings during Initialize and read back through GetString.
        /// </summary>
        public static class StringIDs
        {
            public static readonly string AutomatedPreferencesNotification = "10885";
            public static readonly string GoToPreferences = "10886";
            public static readonly string Preferences = "3381";
            public static readonly string DoNotShowAgain = "8892";
            public static readonly string RECDNotification = "10912";
            public static readonly string ClickHere = "10913";
            public static readonly string CouplerPreferencesNotification = "11354";
        }

        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IPreferenceService _PreferenceService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IWebpageActionRequest _WebActionRequest;
        /// <summary>
        /// View navigated to in the MainSystemContent region from the RECD hyperlink.
        /// </summary>
        const string PediatricsMeasurementView = nameof(PediatricsMeasurementView);
        /// <summary>
        /// Set when the RECD snackbar is shown and never cleared here, which limits it to one
        /// showing per instance and enables OnSnackbarCloseRequested.
        /// </summary>
        private bool _IsRECDSnackbarShown = false;
        /// <summary>
        /// Snackbar display times in milliseconds: 20 s for RECD, 5 s for the others.
        /// </summary>
        const int RECDSnackbarTimerMilliseconds = 20000;
        protected const int AutomatedPreferencesSnackbarTimerMilliseconds = 5000;
        protected const int CouplerSnackbarTimerMilliseconds = 5000;

        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get => _MaterialSnackbarItem;
            set => SetProperty(ref _MaterialSnackbarItem, value);
        }
        private MaterialSnackbarItem _MaterialSnackbarItem;

        public int SnackbarTimerMilliseconds
        {
            get => _SnackbarTimerMilliseconds;
            set => SetProperty(ref _SnackbarTimerMilliseconds, value);
        }
        private int _SnackbarTimerMilliseconds;

        public object SnackbarCheckBoxContent
        {
            get => _SnackbarCheckBoxContent;
            set => SetProperty(ref _SnackbarCheckBoxContent, value);
        }
        private object _SnackbarCheckBoxContent;

        public bool IsSnackbarCheckBoxChecked
        {
            get => _IsSnackbarCheckBoxChecked;
            set 
            {
                SetProperty(ref _IsSnackbarCheckBoxChecked, value);
                // The checkbox state is copied to the session handler on every set, even when
                // SetProperty found no change, and ShowRECDSnackBar reads it back from there.
                _SessionHandler.DoNotShowRECDSnackbar = _IsSnackbarCheckBoxChecked;
            }
        }
        private bool _IsSnackbarCheckBoxChecked;

        public ICommand SnackbarAfterCloseCommand
        {
            get => _SnackbarAfterCloseCommand;
            set => SetProperty(ref _SnackbarAfterCloseCommand, value);
        }
        private ICommand _SnackbarAfterCloseCommand;

        /// <summary>
        /// Lets callers suppress the RECD snackbar; ShowRECDSnackBar checks it.
        /// </summary>
        public bool SkipShowingRECDSnackbar { get; set; }

        protected IConfigMan ConfigMan { get => _ConfigMan; }

        public LandingPageViewModel(IRegionManager regionManager, IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IFittingAPISessionPropertiesHandler sessionHandler, IComponentFactory componentFactory, IConfigMan configMan, IFittingAPIHostHandler hostHandler, IPreferenceService preferenceService, IEventAggregator eventAggregator, IWebpageActionRequest webpageActionRequest)
          : base(stringServiceManager, cyvezoDialogService)
        {
            _SessionHandler = sessionHandler;
            _RegionManager = regionManager;
            _ComponentFactory = componentFactory;
            _ConfigMan = configMan;
            _HostHandler = hostHandler;
            _PreferenceService = preferenceService;
            _EventAggregator = eventAggregator;
            _WebActionRequest = webpageActionRequest;
        }

        public override void Initialize()
        {
            // The guard keeps repeat calls from subscribing the close-request handler twice.
            if (!IsInitialized)
            {
                base.Initialize();
                // Load any strings we need from the string table at this time
                AddStrings(typeof(StringIDs));

                SubscribeToEvents();
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Resetting IsInitialized lets a later Initialize subscribe again.
            UnsubscribeToEvents();
            IsInitialized = false;
        }

        // There is no easy way to wait for snackbar closed event so sleeping a bit and putting Automated Preferences snackbar
        // This will only be shown if the coupler snackbar gets dismissed since it is an action handler
        private async Task OnCouplerSnackBarClosed(string landingPage)
        {
            await Task.Delay(AutomatedPreferencesSnackbarTimerMilliseconds);
            await ShowAutomatedPreferencesSnackBar(landingPage);
        }

        protected async Task<bool> ShouldDisplayCouplerSnackBar()
        {
            // Shows only when the preference was converted, the cached coupler differs from the
            // current one, the cached one is OES, and fitting data exists; the await comes
            // last so it runs only if the cheaper checks pass.
            return _PreferenceService.GetIsPreferenceOESCouplerConverted() &&
                _SessionHandler.GetCachedCouplerType() != _SessionHandler.CouplerType &&
                _SessionHandler.GetCachedCouplerType() == CouplerTypes.Oes &&
                await _HostHandler.HasFittingData;
        }

        private void SubscribeToEvents()
        {
            // Null-conditional calls skip the subscription when there is no aggregator.
            _EventAggregator?.GetEvent<SnackbarCloseRequestedEvent>()?.Subscribe(OnSnackbarCloseRequested);
        }

        private void UnsubscribeToEvents()
        {
            _EventAggregator?.GetEvent<SnackbarCloseRequestedEvent>()?.Unsubscribe(OnSnackbarCloseRequested);
        }

        private void OnSnackbarCloseRequested()
        {
            // Close requests act only once the RECD snackbar has been shown in this instance;
            // before that they are ignored.
            if (_IsRECDSnackbarShown)
            {
                MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
            }
        }

        protected async Task ShowSnackBarsIfNeeded(string landingPage)
        {
            // When the coupler check fails, the automated-preferences path runs right away rather
            // than after a coupler close.
            bool shouldDisplayCouplerPreferencesSnackBar = await ShouldDisplayCouplerSnackBar();
            if (shouldDisplayCouplerPreferencesSnackBar)
            {
                await ShowCouplerSnackBar(landingPage);
            }
            else
            {
                await ShowAutomatedPreferencesSnackBar(landingPage);
            }
        }

        /// <summary>
        /// Shows the coupler notice; when it is dismissed, the automated-preferences notice follows.
        /// </summary>
        private Task ShowCouplerSnackBar(string landingPage)
        {
            ShowPreferencesSnackBar(StringIDs.CouplerPreferencesNotification, StringIDs.Preferences, CouplerSnackbarTimerMilliseconds);
            // Set after the item so the close of this coupler notice runs OnCouplerSnackBarClosed
            // with the same landing page.
            SnackbarAfterCloseCommand = new DelegateCommand(async () => await OnCouplerSnackBarClosed(landingPage));
            // Nothing is awaited; a completed task lets callers await this path like the others.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The automated-preferences notice shows once after the automation changed the preferences,
        /// and only on the page the preferences open first; otherwise the RECD notice may show.
        /// </summary>
        private async Task ShowAutomatedPreferencesSnackBar(string landingPage)
        {
            var automatedPreferences = _ConfigMan?.AutomatedPrefServiceManager;
            // Falls through to RECD when there is no manager, the changed flag is not set, or this
            // page is not the preferred first page, e.g. landingPage FittingPage while the setting
            // maps to PatientPage.
            if (automatedPreferences == null || !automatedPreferences.GetIsPreferencesChanged() || landingPage != await GetPreferredFirstPage())
            {
                await ShowRECDSnackBar();
                return;
            }

            // Clearing the flag before showing makes the notice appear once per change.
            await automatedPreferences.SetIsPreferencesChanged(false);
            ShowPreferencesSnackBar(StringIDs.AutomatedPreferencesNotification, StringIDs.GoToPreferences, AutomatedPreferencesSnackbarTimerMilliseconds);
            SnackbarAfterCloseCommand = new DelegateCommand(async () => await ShowRECDSnackBar());
        }

        private void ShowPreferencesSnackBar(string notificationId, string hyperlinkId, int timerMilliseconds)
        {
            var snackbarHyperlinkContent = _ComponentFactory.CreateLayoutHyperlinkViewModel();
            snackbarHyperlinkContent.Title.Text = GetString(notificationId);
            snackbarHyperlinkContent.Thumbnail.Content = ProgressStates.Information;
            snackbarHyperlinkContent.HyperlinkText.Text = GetString(hyperlinkId);
            snackbarHyperlinkContent.HyperlinkText.FontWeight = FontWeight.Bold;
            // Clicking the hyperlink opens preferences and then tries the RECD snackbar.
            snackbarHyperlinkContent.HyperlinkCommand = new AnalyticsDelegateCommand(async () => await ShowPreferencesDialog(), PreferencesPage);
            MaterialSnackbarItem = new MaterialSnackbarItem(snackbarHyperlinkContent, SnackbarTypes.TimerAndCloseButton, true, false, ProgressStates.Information);
            SnackbarTimerMilliseconds = timerMilliseconds;
            // Clears checkbox text that an earlier RECD snackbar may have set.
            SnackbarCheckBoxContent = null;
        }

        private async Task<string> GetPreferredFirstPage()
        {
            // A null host yields true, so hasNewSession is false and the fine-tune setting is
            // read; otherwise a host without a valid fitting session counts as new.
            bool hasNewSession = !await (_HostHandler.Host?.HasValidFittingSession() ?? Task.FromResult(true));
            string setting = hasNewSession ? _PreferenceService.GetValue<string>("StartScrn_NewFitting") : _PreferenceService.GetValue<string>("StartScrn_FineTune");
            // Start maps to PatientPage, Fit to FittingPage, and any other value, null included,
            // to DataLoggingView.
            return setting == "Start" ? "PatientPage" : setting == "Fit" ? "FittingPage" : "DataLoggingView";
        }

        private async Task ShowRECDSnackBar()
        {
            // When measured RECD exists, the snackbar shows unless it was shown before, "do not show
            // again" is set, showing is skipped, or there is fitting data without a save timestamp.
            if (!_SessionHandler.IsMeasuredRECDAvailable() || _IsRECDSnackbarShown || _SessionHandler.DoNotShowRECDSnackbar || SkipShowingRECDSnackbar
                || (await _HostHandler.HasFittingData && !_HostHandler.TimestampSave.HasValue))
            {
                // Every skip path closes the current snackbar, so the chain ends with nothing
                // shown.
                MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
                return;
            }

            var snackbarHyperlinkContent = _ComponentFactory.CreateLayoutHyperlinkViewModel();
            snackbarHyperlinkContent.Title.Text = GetString(StringIDs.RECDNotification);
            snackbarHyperlinkContent.Thumbnail.Content = ProgressStates.Good;
            snackbarHyperlinkContent.HyperlinkText.Text = GetString(StringIDs.ClickHere);
            snackbarHyperlinkContent.HyperlinkText.FontWeight = FontWeight.Bold;
            // The hyperlink closes the snackbar and navigates to PediatricsMeasurementView.
            snackbarHyperlinkContent.HyperlinkCommand = new AnalyticsDelegateCommand(() => ShowPediatricsMeasurementView(), PatientAutomationIds.PediatricsMeasurementsAction);
            MaterialSnackbarItem = new MaterialSnackbarItem(snackbarHyperlinkContent, SnackbarTypes.TimerAndCloseButton, true, true, ProgressStates.Good);
            SnackbarTimerMilliseconds = RECDSnackbarTimerMilliseconds;
            // Only this snackbar sets checkbox text; checking it sets DoNotShowRECDSnackbar
            // through IsSnackbarCheckBoxChecked.
            SnackbarCheckBoxContent = GetString(StringIDs.DoNotShowAgain);
            // A null after-close command ends the chain here.
            SnackbarAfterCloseCommand = null;
            // From here on this instance never shows the RECD snackbar again, and close requests
            // are acted on.
            _IsRECDSnackbarShown = true;
        }

        private async Task ShowPreferencesDialog()
        {
            // The after-close command is cleared before closing, and the RECD step is called
            // directly below instead.
            SnackbarAfterCloseCommand = null;
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
            _WebActionRequest.NavigateTo(WebNavigation.Preferences);
            await ShowRECDSnackBar();
        }

        private void ShowPediatricsMeasurementView()
        {
            MaterialSnackbarItem = MaterialSnackbarItem.CloseMaterialSnackbarItems();
            // A null region manager skips navigation; the snackbar is closed either way.
            _RegionManager?.NavigateTo(PediatricsMeasurementView).In("MainSystemContent");
        }
    }
}
