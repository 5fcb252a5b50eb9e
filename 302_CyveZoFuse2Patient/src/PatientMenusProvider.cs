/*
 * Builds the patient entries of the hamburger menu. The constructor pulls its services from the
 * Unity container. SetupMenus then queues BuildMenus on the WPF dispatcher, and BuildMenus
 * registers hamburger items before main menus. The speech test result item exists only when the
 * "ShowSpeechTestResult" preference is true. Its command opens a dialog by name through the dialog
 * service. The command is enabled only while the session handler allows changes and the devices
 * are not in a one-side-simulated state.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Unity.Resolution;
using PatientAutomationIds = CyveZo.Fuse3.Automation.HamburgerMenu.PatientAutomationIds;

namespace CyveZo.Fuse2.Patient
{
    public sealed class PatientMenusProvider : BindableBase, IPatientMenusProvider
    {
        /// <summary>
        /// Keys handed to _StringService.GetString to obtain display text.
        /// </summary>
        private static class StringIDs
        {
            public const string DataLogging = "1989";
            public const string Caption_NotConnected = "3926";
            public const string Msg_NotConnected = "7547";
            public const string OK = "2197";
            public const string Speech = "1524";
            public const string PassCode = "9409";
            public const string PassCodeHint = "9410";
            public const string Notifications = "9762";
        }

        private const string SPEECH_TEST_RESULT_MENUITEM = "SpeechTestResultMenuItem";
        public ObservableCollection<CyveZoMenuItem> NotificationsCollection { get; set; } = new ObservableCollection<CyveZoMenuItem>();


        private readonly IUnityContainer _Container;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IMenuService _MenuService;
        private readonly ICyveZoLogger _Logger;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        private readonly ITimelineCloudServices _TimelineCloudServices;

        private readonly IStringServiceManager _StringService;
        private readonly IPreferenceService _PreferenceService;
        private readonly IAuthenticationServices _AuthenticationServices;

        private readonly bool _ShowConsent;
        private readonly string _Market;

        /// <summary>
        /// Every service except the region manager comes from the container. When IConfigMan
        /// resolves to null, _StringService, _PreferenceService and _Market stay null, and the
        /// menu-building methods read the first two.
        /// </summary>
        public PatientMenusProvider(IUnityContainer container, IRegionManager regionManager)
        {
            this._Container = container;
            this._MenuService = container.Resolve<IMenuService>();
            this._Logger = container.Resolve<ICyveZoLogger>();
            this._CyveZoDialogService = container.Resolve<ICyveZoDialogService>();
            this._RegionManager = regionManager;
            this._EventAggregator = container.Resolve<IEventAggregator>();

            this._SessionHandler = container.Resolve<IFittingAPISessionPropertiesHandler>();
            this._AuthenticationServices = container.Resolve<IAuthenticationServices>();

            IConfigMan configMan = container.Resolve<IConfigMan>();
            if (configMan is not null)
            {
                this._StringService = configMan.StrServiceManager;
                this._PreferenceService = container.Resolve<IPreferenceService>();
                _Market = configMan.GetApplicationPreference("Market");
            }


        }

        private void BuildMenus()
        {
            RegisterHamburgerItems();
            BuildMainMenus();
        }

        private void RegisterHamburgerItems()
        {
            RegisterSpeechTestResult();
        }

        private void BuildMainMenus()
        {
            RegisterDataLoggingMenu();
        }

        private void RegisterSpeechTestResult()
        {
            // The preference decides whether the item exists at all; with false nothing is
            // registered and only a log line is written.
            bool showSpeechTestResult = _PreferenceService.GetValue<bool>("ShowSpeechTestResult");

            if (showSpeechTestResult)
            {
                // SortIndex 102 orders the item among others in the Patient hamburger location.
                // The command awaits OpenSpeechTestResult and asks CanOpenSpeechTestResult for its
                // enabled state.
                CyveZoMenuItem cyveZoMenuItem = new CyveZoMenuItem
                {
                    ID = SPEECH_TEST_RESULT_MENUITEM,
                    Title = _StringService.GetString(StringIDs.Speech),
                    Command = new AnalyticsDelegateCommand(async () => await OpenSpeechTestResult(), CanOpenSpeechTestResult, PatientAutomationIds.SpeechAction, XPlatform.Logging.Interfaces.Category.UI),
                    Location = Fuse2.UICommon.HamburgerMenuLocation.Patient,
                    SortIndex = 102,
                    AutomationId = PatientAutomationIds.SpeechAction,
                };
                _MenuService.RegisterHamburgerMenu(cyveZoMenuItem);
                _Logger.Log("Can now speech test", XPlatform.Logging.Interfaces.Category.UI);
            }
            else
            {
                _Logger.Log("Can now speech Is not available.", XPlatform.Logging.Interfaces.Category.UI);
            }

        }

        private Task OpenSpeechTestResult()
        {
            var parameters = new DialogParameters();
            parameters.Add("Title", _StringService.GetString(StringIDs.Speech));

            // With no dialog service the conditional access yields null, and the completed-task
            // fallback keeps the command's await from failing on a null task. The name must match
            // the key PatientModule registers SpeechTestResultView under.
            Task dialogTask = _CyveZoDialogService?.ShowDialogAsync("SpeechTestResultView", parameters);
            return dialogTask ?? Task.CompletedTask;
        }

        private bool CanOpenSpeechTestResult()
        {
            // Both must hold: the session must be modifiable, and the devices must not be one
            // connected side plus one simulated side.
            return _SessionHandler.CanModifySession && !_SessionHandler.IsOneSideConnectedOneSideSimulated();
        }

        private void DataLoggingCommandEx()
        {
            _RegionManager
                   .NavigateTo("PatientPage")
                   .In("MainContent")
                   .ThenTo("DataLoggingView")
                   .In("PatientMainContent");
        }

        bool DataLoggingCommandCanEx()
        {
            return true;
        }

        private void RegisterDataLoggingMenu()
        {

        }


        public void Dispose()
        {
            _TimelineCloudServices?.ClearSession();
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// BeginInvoke queues BuildMenus on the UI thread at ContextIdle, below input and render
        /// priority, so registration waits for pending UI work. Awaiting the returned operation
        /// completes after BuildMenus has run.
        /// </summary>
        public async Task SetupMenus()
        {
            await Application.Current.Dispatcher.BeginInvoke(BuildMenus, DispatcherPriority.ContextIdle);
        }
    }
}
