/*
 * Sets the application up before any patient work. The constructor registers background actions
 * with the background service, each under a name and a phase: initializing the fitting framework,
 * fetching cloud endpoints, starting a notifier process, choosing proxy settings and setting up
 * analytics. Some of these actions first await other named background tasks, so they can only
 * proceed after those tasks finish. When the state activates, it wires the domain event relay to
 * the framework's event handler and publishes a completion event. It then takes its first
 * transition: to patient data loading, or to the launch pad when the launch was flagged as having
 * no patient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.PubSubEvents;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using Unity.Resolution;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class InitializationState : SystemState
    {
        private readonly IFittingFrameWorkAPI _Framework;
        private readonly IDomainEventRelay _EventRelay;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IConfigMan _ConfigMan;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _logger;
        private readonly IHost _Host;
        private readonly ModuleTypesManager _ModuleTypesManager;
        private readonly IEventAggregator _EventAggregator;
        private readonly IUnityContainer _Container;
        private const string NoahModule = "NoahModule";
        private const string AutoREMModule = "AutoREMModule";
        private const string AccessoriesModule = "AccessoriesModule";
        private const string AccessoryPairingModule = "AccessoryPairingModule";
        public const string NOTIFY_DEBUG_DIR = "FSNotify";
        public const string GN_CYVEZO_DIR = "GN CyveZo";
        public const string NOTIFY_RELEASE_DIR = "JALLERIX Notify";
        public const string NOTIFY_EXE = "FSNotify.exe";
        private const string Please_Wait = "9957";

        /// <summary>
        /// Cached path to the notifier executable. It is null until the FSNotify property first
        /// runs, and then holds either the full path or an empty string when the folder is missing.
        /// </summary>
        private string _FSNotify;
        private string FSNotify
        {
            // The folder is the roaming application-data folder plus the two fixed directory
            // names. The result is cached even when it is empty, so a folder created later is not
            // picked up.
            get
            {
                if (_FSNotify == null)
                {
                    string roamingFolder = string.Empty;
                    roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    roamingFolder = Path.Combine(roamingFolder, GN_CYVEZO_DIR, NOTIFY_RELEASE_DIR);
                    Logger.Log("FSNotify directory: " + roamingFolder, Category.Info);
                    if (Directory.Exists(roamingFolder))
                        _FSNotify = Path.Combine(roamingFolder, NOTIFY_EXE);
                    else
                    {
                        _FSNotify = string.Empty;
                        Logger.Log("FSNotify directory '" + roamingFolder + "' doesn't exist", Category.Info);
                    }

                    Logger.Log("FSNotify.exe: " + _FSNotify, Category.Info);
                }

                return _FSNotify;
            }
        }

        public InitializationState(ISystemContext context, ICyveZoLogger logger, IFittingFrameWorkAPI framework,
            IDomainEventRelay eventBridge, ICyveZoDialogService cyvezoDialogService, IConfigMan config,
            DRANOZA.Fitting.Preferences.IPreferenceService preferenceService, ModuleTypesManager moduleTypesManager, IEventAggregator eventAggregator, IUnityContainer container,
            [OptionalDependency] IHost host)
            : base(context, logger)
        {
            _Framework = framework;
            _EventRelay = eventBridge;
            _CyveZoDialogService = cyvezoDialogService;
            _ConfigMan = config;
            _ModuleTypesManager = moduleTypesManager;
            _PreferenceService = preferenceService;
            _logger = logger;
            _EventAggregator = eventAggregator;
            _Host = host;
            _Container = container;
            // HandleFrameworkInitialization is registered with Phase.Immediately and the other
            // actions with Phase.App, so the background service can run them at different stages.
            JALLERIXBackgroundService.RegisterAction(HandleFrameworkInitialization, nameof(HandleFrameworkInitialization),
                Phase.Immediately);
            JALLERIXBackgroundService.RegisterAction(InitializeCloudEndpoints, nameof(InitializeCloudEndpoints), Phase.App);
            JALLERIXBackgroundService.RegisterAction(LaunchFSNotifyForWebUpdates, nameof(LaunchFSNotifyForWebUpdates),
                Phase.App);
            JALLERIXBackgroundService.RegisterAction(DetermineProxyUsage, nameof(DetermineProxyUsage), Phase.App);
            // Wrapping analytics setup in a lambda defers the Setup call until the action runs
            // instead of running it in the constructor.
            JALLERIXBackgroundService.RegisterAction(() => { return CyveZoAnalytics.Instance.Setup(LogEnvironment.Production); },
                $"{nameof(CyveZoAnalytics)}.{CyveZoAnalytics.Instance.Setup}", Phase.App);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The post-increment gives the patient-loading transition index 0 and the
            // unconditional launch-pad transition index 1, so the launch pad is the route taken
            // when ShouldLoadPatient returns false.
            int index = 0;
            return new SortedSet<Transition>
            {
                new Transition(index++)
                {
                    Condition = ShouldLoadPatient,
                    State = typeof(PatientDataLoadingState),
                    TrailLog = "Load Patient Data"
                },
                new Transition(index++)
                {
                    Condition = Transition.Always, State = typeof(LaunchPadNoPatientState),
                    TrailLog = "Load Patient Data"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // The relay is wired to the framework's event handler before the completion event is
            // published and before the next state is entered.
            InitializeEventSystem();
            _EventAggregator?.GetEvent<SystemInitializationStateCompletedEvent>()?.Publish();
            await this.PerformCurrentActiveTransition();
        }

        private Task InitializeCloudEndpoints()
        {
            return Task.Run(async () =>
            {
                // Waits for the background task named RegisterCloudServices before ICloudServices
                // is resolved from the container.
                await JALLERIXBackgroundService.GetTask("RegisterCloudServices").ConfigureAwait(false);
                var cloudServices = _Container.Resolve<ICloudServices>();
                // A null task from GetIXDETOREndpoints counts as failure, so no country code is
                // stored. When the call succeeds, the stored code may still be null.
                if (await (cloudServices.GetIXDETOREndpoints(null, _ConfigMan.GetApplicationPreference("Market")) ??
                    Task.FromResult(false)))
                {
                    Context.Parameters.Add("FetchRfusMarket", cloudServices.CountrySpecificEndpoints?.CountryCode);
                }
            });
        }

        /// <summary>
        /// Returns true unless the IsNoPatientLaunch parameter holds true.
        /// PatientDatabaseSelectionState sets that parameter to false.
        /// </summary>
        private bool ShouldLoadPatient() =>
            !Context.Parameters["IsNoPatientLaunch"].GetValueAs<bool>();

        private async Task HandleFrameworkInitialization()
        {
            // Waits for the remaining framework services to be registered before the framework is
            // touched.
            await JALLERIXBackgroundService.GetTask("RegisterRemainingFittingFrameworkServices");
            if (_Framework != null)
            {
                // The host is an optional dependency and may be null. It is handed to the
                // framework before Initialize runs.
                _Framework.HostHandler.Host = _Host;
                if (!_Framework.IsInitialized)
                {
                    // Initialize is skipped when the framework is already initialized, but
                    // InitializeAllHandlers below runs on every call.
                    await _Framework.Initialize().ConfigureAwait(true);
                }

                await _Framework.InitializeAllHandlers().ConfigureAwait(false);
            }
        }

        private Task ShowWaitDialog()
        {
            var pdv = new ProgressViewParameter()
            {
                Text = _ConfigMan?.StrServiceManager?.GetString(Please_Wait)
            };

            var parameters = new DialogParameters() { { "ProgressViewParameter", pdv } };
            return _CyveZoDialogService?.ShowDialogAsync("ProgressView", parameters, true, "SecondaryHiddenTitleModalDialogWindow") ?? Task.CompletedTask;
        }

        private void InitializeEventSystem()
        {
            // The guard keeps a repeated activation from initializing the relay a second time.
            if (!_EventRelay.IsInitialized)
            {
                _EventRelay.Initialize(_Framework.EventHandler);
            }
        }

        private bool ShouldExcludeModule(string moduleName)
        {
            string[] remoteModules = { NoahModule, AutoREMModule };
            string[] hardwareModules = { AccessoriesModule, AccessoryPairingModule };
            return (remoteModules.Contains(moduleName) && !Context.Parameters.Has("LaunchedFromNoah")) ||
                   hardwareModules.Contains(moduleName);
        }

        private Task LaunchFSNotifyForWebUpdates()
        {
            var t = Task.CompletedTask;

            // When either cloud service is enabled, another module launches the notifier and
            // nothing is started here. A null config counts as disabled.
            if ((_ConfigMan?.IsRftServiceEnabled() ?? false) || (_ConfigMan?.IsLiveAssistEnabled() ?? false))
            {
                _logger.Log("Cloud Service is enabled & SignIn module will take care of launching FSNotify...",
                    Category.Info);
                return t;
            }

            // The process is looked up by the executable's file name without its extension, taken
            // from the cached FSNotify path.
            var proc = Process
                .GetProcessesByName(Path.GetFileNameWithoutExtension(FSNotify))
                ?.FirstOrDefault();
            if (proc == null)
            {
                var enableWebUpdate = _PreferenceService.GetValue<bool>("EnableWebUpdates");
                Logger.Log($"AllowWebUpdates: '{_ConfigMan.AllowWebUpdates}' EnableWebUpdates: '{enableWebUpdate}'",
                    Category.Info);
                // The notifier starts only when the config allows web updates and the user
                // preference enables them. The non-short-circuit & evaluates both operands every
                // time.
                if (_ConfigMan.AllowWebUpdates & enableWebUpdate)
                {
                    Logger.Log("Starting System Tray...", Category.Info);
                    // A failed start is logged and swallowed, so initialization continues without
                    // the notifier.
                    try
                    {
                        Process.Start(new ProcessStartInfo(FSNotify) { UseShellExecute = true });
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Can't start System Tray message - " + e.Message, Category.Error);
                    }
                }
                else
                {
                    Logger.Log("Web Updates not allowed and/or not enabled. No need to start System Tray...",
                        Category.Info);
                }
            }
            else
            {
                Logger.Log("System Tray process already running.", Category.Info);
            }
            // All the work above is synchronous, so the returned task is already completed.
            return t;
        }

        private Task DetermineProxyUsage()
        {
            return Task.Run(() =>
            {
                // True means the process uses the system proxy. False means a configured system
                // proxy is overridden; when the system has no proxy, the default is left
                // unchanged.
                var useProxy = _PreferenceService.GetValue<bool>("AutoDetectProxySetting");
                if (useProxy == true)
                {
                    _logger.Log("ProxyConnectionStatus= Use System Proxy", Category.Info);
                    SetApplicationProxyToDefault();
                }
                else
                {
                    _logger.Log("ProxyConnectionStatus= Do not use proxy", Category.Info);
                    if (IsProxySetInSystem()) { CreateInvalidProxy(); }
                }
            });
        }

        private void SetApplicationProxyToDefault()
        {
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        private bool IsProxySetInSystem()
        {
            var getSystemProxy = WebRequest.GetSystemWebProxy();
            // GetProxy returns the destination itself when no proxy applies to it, so getting back
            // a different URI means a system proxy is configured for this test address.
            var testCaseUri = new Uri("https://proxy.example.com");
            var systemProxyUrl = getSystemProxy.GetProxy(testCaseUri);
            _logger.Log($"ProxyConnectionUrl= {getSystemProxy.GetProxy(testCaseUri)}", Category.Info);
            return systemProxyUrl != testCaseUri;
        }

        private void CreateInvalidProxy()
        {
            // Replaces the process-wide default proxy with a fixed host on port 80 instead of the
            // system proxy.
            WebRequest.DefaultWebProxy = new WebProxy("00.0.0.0", 80);
        }
    }
}
