/*
 * Boots the stand-alone WPF shell on Prism with a Unity container. The constructor sets the
 * stand-alone flag, the brand and the logger. OnStartup enforces a single instance, fixes the
 * working directory, loads the theme, starts pending background phases and then calls
 * StartupAfterSplash, which runs Prism's own startup. Prism then calls back into RegisterTypes,
 * ConfigureModuleCatalog, the region overrides, CreateShell and InitializeShell, which fill the
 * shared fields _ContainerRegistry, _Logger and _ConfigMan that later steps read. When the
 * background phases finish, the fitting framework is registered, the window is shown and
 * navigated, and analytics starts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.XPath;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Steganography;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using DRANOZA.Web.Interfaces;

using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity;

using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.JALLERIX;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Prism.Extension;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.Prism.PrismExtension.Regions.Behaviors;
using CyveZo.Fuse2.RegionAdapters;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.WPF;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended;
using CyveZo.Fuse3.Dialogs.WPF;
using CyveZo.Fuse3.Dispatch.WPF;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.IconPack.WPF;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Material.WPF;
using CyveZo.Fuse3.Pattern;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.StandAlone.Helper;
using CyveZo.Fuse3.StandAloneData;
using CyveZo.Fuse3.Theme.JALLERIX;
using CyveZo.Fuse3.Theme.JALLERIX.Extensions;
using CyveZo.Fuse3.Theme.WPF;
using CyveZo.Fuse3.WebHost;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Configuration;
using CyveZo.XPlatform.Logging.Interfaces;

using Unity;
using Unity.Injection;
using Unity.Lifetime;


using static CyveZo.Fuse2.UICommon.RegionManagerExtension;

namespace CyveZo.Fuse3.StandAlone
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Read once in the constructor and used for the logger brand, the taskbar ID and the theme
        /// namespace; with no value, each of these falls back to an empty or default brand.
        /// </summary>
        private readonly BrandConstant? _BrandPrefix;

        /// <summary>
        /// Null until RegisterTypes resolves it during base.OnStartup, so code that runs earlier
        /// must not use it.
        /// </summary>
        private ICyveZoLogger _Logger;
        private IConfigMan _ConfigMan;
        /// <summary>
        /// Captured in RegisterTypes and reused later by InitializeShell, StartupAfterSplash and
        /// OnStandAloneLoaded to reach the same Unity container.
        /// </summary>
        private IContainerRegistry _ContainerRegistry;
        private DynamicFontSizingWPF _DynamicFontSizingWPF;
        private AssemblyResolver _AssemblyResolver;
        /// <summary>
        /// Kept so StartupAfterSplash can pass the original arguments on to Prism's base OnStartup.
        /// </summary>
        private StartupEventArgs _StartupEventArgs;
        /// <summary>
        /// Task of the pending background phases started in OnStartup; StartupAfterSplash chains
        /// the fitting framework setup and window display onto its completion.
        /// </summary>
        private Task _BackgroundTasks;

        /// <summary>
        /// Instantiate the application
        /// </summary>
        public App()
        {
            // This allows us to override the command lines even on production so we can set up debugging on stand alone
            string[] commandLines = Environment.GetCommandLineArgs();
            // Argument zero is the executable path, so it is checked too; the substring match is
            // case-sensitive, so any argument containing "IDebug" launches the debugger unless one
            // is already attached.
            if (commandLines.Any(arg => arg.Contains("IDebug")) && !Debugger.IsAttached)
            {
                Debugger.Launch();
            }

            // Set before anything else runs so that code reading the flag during startup sees
            // stand-alone mode.
            RCLPackages.IsStandAlone = true;

            // Must come before InitializeLogger, which reads _BrandPrefix to build the logger
            // brand.
            _BrandPrefix = Branding.GetBrandConstant();

            InitializeLogger();
        }

        /// <summary>
        /// Startup Override
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // CyveZo Custom Logic for single instance enforcement
            if (!ProcessExtensions.IsOnlyProcess()) Environment.Exit(0);

            // Runs before theme loading and container setup so JIT profiling covers as much
            // startup code as possible.
            ConfigureProfileOptimization();

            // Required for clearing the Windows Taskbar of other instances of this application
            var brandPrefix = _BrandPrefix.HasValue ? _BrandPrefix.Value.ToString() : string.Empty;
            // All instances share this ID, built as "CyveZo.JALLERIX." plus the brand name, so
            // Windows groups them under one taskbar entry. With no brand the ID ends with the dot.
            WinAPI.SetCurrentProcessExplicitAppUserModelID($"CyveZo.JALLERIX.{brandPrefix}");

            // OnStartup does not call base.OnStartup directly; the arguments are stored for
            // StartupAfterSplash, which does.
            _StartupEventArgs = e;

            // Created with the application Dispatcher and disposed again in Dispose on exit.
            _AssemblyResolver = new AssemblyResolver(Dispatcher);

            // Done before the theme and background phases run, so relative paths resolve against
            // the executable folder from here on.
            SetCurrentDirectory();

            // With a brand, its namespace comes from the brand metadata; otherwise the default
            // BrandNamespace is used. LoadTheme is called right away so resources exist before any
            // window is built.
            new GlobalThemeLoader(_BrandPrefix.HasValue ? BrandMetadataMapper.GetBrandMetadataByBrandConstant(_BrandPrefix.Value).Brand.ToBrandNamespace() : BrandNamespace.ToBrandNamespace(), true, true, true, true, true, true, true, true, true, true, CyveZoLogger.Instance).LoadTheme();
            // Only constructed here; MainWindow_Loaded starts it once the window has loaded, and
            // Dispose releases it.
            _DynamicFontSizingWPF = new DynamicFontSizingWPF();

            // Start the first pending services early so we are more likey to get up and running asap.
            _BackgroundTasks = JALLERIXBackgroundService.ExecutePendingPhases();

            // Runs the Prism bootstrap, which in turn calls RegisterTypes, the region and module
            // overrides, CreateShell and InitializeShell.
            StartupAfterSplash();
        }

        /// <summary>
        /// Releases app resources before Prism and WPF finish their own exit handling.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Dispose();

            base.OnExit(e);
        }

        /// <summary>
        /// Called once by Prism during base.OnStartup; OverrideMetadata throws if repeated for the
        /// same type, so this must stay in a step that runs once.
        /// </summary>
        protected override Window CreateShell()
        {
            // Disable Autowiring for Stand alone.  Use Xaml Behavior for DataContext instead.
            ViewModelLocator.AutoWireViewModelProperty.OverrideMetadata(typeof(System.Windows.FrameworkElement), new FrameworkPropertyMetadata(false));

            // The window is built but not shown here; OnInitialized is empty, which skips Prism's
            // default MainWindow.Show, and the window is shown later from StartupAfterSplash.
            var window = ContainerLocator.Container.Resolve<StandAloneWindow>(); // Standalone container not registered with Prism, so use ContainerLocator

            // Temporary work-around for HostedWindow invalid WPF version.
            // Force it to load after the executing assemly.
            window.Loaded += MainWindow_Loaded;

            // Prism assigns the returned window to Application.MainWindow, which MainWindow_Loaded
            // relies on when detaching its handler.
            return window;
        }

        protected override void InitializeShell(Window shell)
        {
            // The base call makes the shell the application's MainWindow.
            base.InitializeShell(shell);

            // This registers null if the shell does not implement ICyveZoWindow.
            _ContainerRegistry.RegisterInstance(shell as ICyveZoWindow);

            // The title is only set when the shell implements ICyveZoWindow; any other shell keeps
            // its own title.
            var jallerixWindow = shell as ICyveZoWindow;
            if (jallerixWindow != null)
            {
                // The title text comes from the "DisplayNameFull" application preference, so
                // _ConfigMan must already be set by RegisterTypes.
                jallerixWindow.WindowTitle = new ObjectName(-1, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
            }
        }

        /// <summary>
        /// Left empty so Prism does not show the main window at the end of initialization;
        /// StartupAfterSplash shows it after the fitting framework is ready.
        /// </summary>
        protected override void OnInitialized()
        {
        }

        /// <summary>
        /// Adds the dialog and web host modules and loads them at once instead of waiting for
        /// Prism's module initialization.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            // Only the adding is guarded; the load calls below run even when the catalog is null.
            if (moduleCatalog != null)
            {
                moduleCatalog.AddModule(new ModuleInfo(typeof(DialogModule)));
                moduleCatalog.AddModule(new ModuleInfo(typeof(WebHostModule)));
            }

            // LoadModule is passed the type name, which matches the ModuleInfo name because a
            // ModuleInfo built from a type takes the type's name as its module name.
            IModuleManager moduleManager = Container.Resolve<IModuleManager>();
            moduleManager.LoadModule(nameof(DialogModule));
            moduleManager.LoadModule(nameof(WebHostModule));
        }

        /// <summary>
        /// Called by Prism inside base.OnStartup before the shell is created; it also fills
        /// _ContainerRegistry, _Logger and _ConfigMan for later steps.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _ContainerRegistry = containerRegistry;

            // Register Presentation Framework
            CyveZo.Fuse3.Logging.Logging.PerformRegistration((t1, t2) => { _ContainerRegistry.RegisterInstance(t1, t2); });
            // The logging and analytics packages receive ready instances through RegisterInstance,
            // while the packages further down map service types to implementations through
            // Register.
            CyveZo.Fuse3.Logging.Analytics.Analytics.PerformRegistration((t1, t2) => { _ContainerRegistry.RegisterInstance(t1, t2); });
            // These two callbacks use the parameter rather than the field; both refer to the same
            // registry, set just above.
            DispatchWPF.PerformRegistration((t1, t2) => { containerRegistry.RegisterInstance(t1, t2); });
            CyveZo.Fuse3.IconPack.IconPack.PerformRegistration((t1, t2) => { containerRegistry.RegisterInstance(t1, t2); });
            CyveZo.Fuse3.Material.Material.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            BindableWPF.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            ControlsExtended.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Presentation.Presentation.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Component.Component.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Pattern.Pattern.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });

            // The order of the following commands are critical!
            MaterialDynamicResources.Initialize();
            // Runs after the Material and IconPack registrations above, since both set up
            // resources for packages already in the container.
            IconPackWPF.Initialize();

            // The underlying Unity container is used directly so lifetimes can be given for the
            // registrations below.
            var container = _ContainerRegistry.GetContainer();

            // Data services go in before the host and region types that follow.
            ServiceRegistrations.RegisterStandAloneDataServices(containerRegistry);

            // Every type below with a ContainerControlledLifetimeManager is a singleton in this
            // container: one instance is shared by every resolve.
            container.RegisterType(typeof(IHostHelper), typeof(HostHelper), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(PatientsHost), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(PatientsHostService), new ContainerControlledLifetimeManager());
            // These three replace Prism's region behavior factory, content loader and view
            // registry with CyveZo versions, so the region overrides below receive
            // CyveZoRegionBehaviorFactory.
            container.RegisterType(typeof(IRegionBehaviorFactory), typeof(CyveZoRegionBehaviorFactory), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IRegionNavigationContentLoader), typeof(CyveZoContentLoader), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IRegionViewRegistry), typeof(CyveZoViewRegistry), new ContainerControlledLifetimeManager());

            // Registered with no lifetime manager, so each resolve creates a new ProcessInvoker.
            container.RegisterType(typeof(IProcessInvoker), typeof(ProcessInvoker), new InjectionMember[] { });
            container.RegisterType(typeof(IWebJALLERIXProcessInvoker), typeof(WebJALLERIXProcessInvoker), new ContainerControlledLifetimeManager());

            // Resolved only after the logging package registered its instances above.
            _Logger = Container.Resolve<ICyveZoLogger>();
            _ConfigMan = ConfigMan.Instance;
            // The singleton config manager is registered before it adds its own services, so those
            // services can resolve IConfigMan.
            _ContainerRegistry.RegisterInstance(_ConfigMan);
            // The first callback registers instances and the second maps service types to
            // implementations.
            ConfigMan.Instance.RegisterServices((type, instance) => { containerRegistry.RegisterInstance(type, instance); }, (service, implementation) => { containerRegistry.Register(service, implementation); });
        }

        /// <summary>
        /// Builds the fitting framework in two phases: essential handlers synchronously on the
        /// calling thread, then the remaining handlers on the thread pool. The returned task
        /// completes when the second phase has registered its handlers.
        /// </summary>
        private Task RegisterFittingFramework()
        {
            // Resolving FittingFrameWorkAPI depends on RegisterTypes having already filled the
            // container.
            var framework = Container.Resolve<FittingFrameWorkAPI>();
            var configMan = Container.Resolve<IConfigMan>();
            var standAloneLogger = Container.Resolve<ICyveZoLogger>();

            // Create these needed during startup in sync.
            framework.CreateEssentialHandlers(configMan, standAloneLogger);

            // Register the default instances
            RegisterInstances(framework, framework.HostHandler, framework.SessionProperties);

            // The remaining handlers are created and registered on a pool thread; the caller
            // awaits this task before showing the window.
            return Task.Run(() =>
            {
                // Create the remainder in async
                framework.CreateRemainingHandlers(Container.Resolve<IConfigMan>());

                // Each object passed is registered under every non-System interface it implements,
                // so callers can resolve any handler by its interfaces.
                RegisterInstances(
                       framework.EventHandler
                     , framework.DeviceCommunication
                     , framework.DeviceDetect
                     , framework.Accessories
                     , framework.Connection
                     , framework.ConnectionValidation
                     , framework.DeviceRead
                     , framework.DeviceSave
                     , framework.DfsCalibration
                     , framework.Features
                     , framework.Gain
                     , framework.InSituPreparationHandler
                     , framework.InSituProgramHandler
                     , framework.Programs
                     , framework.Reconfiguration
                     , framework.DeviceReset
                     , framework.Satisfy
                     , framework.Simulation
                     , framework.TestDevice
                     , framework.TransferSettings
                     , framework.RemHandler
                     , framework.PhysicalPropertiesHandler
                     , framework.FittingRuleHandler
                     , framework.EarToEar
                     , framework.FittingAPIAutoRelateHandler
                     , framework.FirmwareUpdateHandler
                     , framework.CrosBiCrosHandler
                     , framework.SpeechInNoiseConverterHandler
                     , framework.LockUnlockHandler
                 );
            });
        }

        /// <summary>
        /// This will register all public Interfaces a class is deriving from.  Do not call with primitive objects, enums, or string instances.  The method tries to prevent this, but isn't foolproof.
        /// </summary>
        /// <param name="instances"></param>
        private void RegisterInstances(params object[] instances)
        {
            // Each object is registered under each interface it implements, as in the note above.
            foreach (var instance in instances)
            {
                // Drops interfaces whose full name starts with "System", ignoring case, such as
                // IDisposable, so framework interfaces are not bound to these instances.
                var interfaces = instance.GetType().GetInterfaces().Where(x => !x.FullName.StartsWith("System", StringComparison.CurrentCultureIgnoreCase)).ToList();

                // Container is Prism's container wrapper; GetContainer returns the Unity container
                // so an instance can be registered under a runtime interface type.
                interfaces.ForEach(interfaceType => Container.GetContainer().RegisterInstance(interfaceType, instance));
            }
        }

        /// <summary>
        /// Keeps Prism's default adapters and adds one for ContentPresenter, so a ContentPresenter
        /// can act as a region host.
        /// </summary>
        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);

            // The adapter comes from the container so its dependencies are injected.
            regionAdapterMappings.RegisterMapping(typeof(ContentPresenter), Container.Resolve<ContentPresenterRegionAdapter>());
        }

        /// <summary>
        /// Starts from Prism's default behaviors, then removes the "AutoPopulate" behavior and adds
        /// eight CyveZo and Prism behaviors to every region.
        /// </summary>
        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);

            var factory = regionBehaviors as CyveZoRegionBehaviorFactory;

            // The conditional access guards only the removal. If the factory is not a
            // CyveZoRegionBehaviorFactory, the next call throws a NullReferenceException.
            factory?.RemoveBehavior("AutoPopulate");
            // The eight behavior types are added to the factory and applied to regions created
            // after this point.
            factory.AddBehaviors(new[]
                                 {
                                    typeof(DisposeClosedViewsBehavior)
                                  , typeof(LazyInitializeBehavior)
                                  , typeof(RegionContextAwareBehavior)
                                  , typeof(ClearInnerRegionsBehavior)
                                  , typeof(CyveZoPopulateRegionBehavior)
                                  , typeof(SyncNavigationBehavior)
                                  , typeof(NavigateViewsInPendingBehavior)
                                  , typeof(CyveZoLoadedRegionViewBehavior)
                                 });
        }

        /// <summary>
        /// Sets the working directory to the folder of the entry executable.
        /// </summary>
        private void SetCurrentDirectory()
        {
            // Going through Uri.LocalPath turns the assembly location into a plain local file path
            // before its directory is taken.
            var uri = new Uri(Assembly.GetEntryAssembly().Location);
            // This is required because when the StartUpServices are run
            // this sets the CurrentDirectory to System/32 by default. This
            // causes a lot of problems later on with assembly and file paths.
            Environment.CurrentDirectory = Path.GetDirectoryName(uri.LocalPath);
        }

        /// <summary>
        /// Runs Prism's startup, logs how long it took, then waits for the background phases before
        /// registering the fitting framework and showing the window.
        /// </summary>
        private void StartupAfterSplash()
        {
            // Timing starts here, just before the Prism bootstrap, so the logged duration covers
            // base.OnStartup only.
            var startLoad = DateTime.Now; // since we have a splash screen, we can adjust.

            // After this returns, RegisterTypes has run, so _Logger and _ContainerRegistry are
            // safe to use below.
            base.OnStartup(_StartupEventArgs);

            // For example, a start at 10:00:00.0 and an end at 10:00:02.5 logs "OnStartup took 2.5
            // Seconds".
            var diff = DateTime.Now.Subtract(startLoad);

            _Logger.Log("Workflow:: Open Standalone", Category.UserInteraction);
            _Logger.Log($@"OnStartup took {diff.TotalSeconds} Seconds", Category.Information);

            // The subscription is one-shot: OnStandAloneLoaded removes itself on the first event.
            var eventAggregator = _ContainerRegistry.GetContainer().Resolve<IEventAggregator>();
            eventAggregator.GetEvent<StandAloneLoadedEvent>().Subscribe(OnStandAloneLoaded);

            // Once we know the window is open, lets run dependencies in the background.
            _BackgroundTasks.ContinueWith(async t =>
            {
                // The continuation runs whether the background phases succeeded or failed;
                // anything thrown in this block is logged rather than rethrown.
                try
                {
                    await RegisterFittingFramework();
                    // Show and navigation must run on the UI thread, so they are marshaled through
                    // the Dispatcher at Send priority after the framework handlers are registered.
                    await Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, () =>
                    {
                        Current.MainWindow.WindowState = WindowState.Maximized;
                        Current.MainWindow.Show();

                        var regionManager = ContainerLocator.Container.Resolve<IRegionManager>();
                        // Navigation into "ShellContent" follows Show, so the region exists in the
                        // visual tree when the navigation request is made.
                        regionManager.NavigateTo("MainWebShell").In("ShellContent");
                    });
                    // Analytics starts only after the window is shown, and InitializeAnalytics
                    // moves its own work onto the thread pool.
                    InitializeAnalytics();
                }
                catch (Exception ex)
                {
                    _Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Unsubscribes itself on the first StandAloneLoadedEvent; the bool payload is ignored.
        /// </summary>
        private void OnStandAloneLoaded(bool obj)
        {
            var eventAggregator = _ContainerRegistry.GetContainer().Resolve<IEventAggregator>();
            eventAggregator.GetEvent<StandAloneLoadedEvent>().Unsubscribe(OnStandAloneLoaded);
        }

        private void InitializeLogger()
        {
            // The brand string ends up as the brand constant's text plus "_SA", or just "_SA" when
            // no brand is set, because a null nullable formats as empty in the interpolation on
            // the next line.
            var brandPrefix = _BrandPrefix.HasValue ? _BrandPrefix.Value.ToString() : string.Empty;
            brandPrefix = $"{_BrandPrefix}_SA";

            // Runs from the constructor, so the brand is set before any other startup code logs.
            CyveZoLogger.Instance.Brand = brandPrefix;
            // From here on, every exception the logger records is also sent to analytics by
            // CyveZoLogger_ExceptionLogged.
            CyveZoLogger.Instance.ExceptionLogged += CyveZoLogger_ExceptionLogged;
        }

        /// <summary>
        /// Reads "IxdetorEnvironment" from configuration: a missing key counts as "prd" and gives
        /// Production. Any other value, including "PRD" in another case, gives Development, since
        /// the comparison is exact.
        /// </summary>
        private LogEnvironment GetLoggerEnvironment()
        {
            var environment = LogEnvironment.Unknown;

            // Analytics is used inside Logs.
            // Brand Var is no longer configurable to prd or tst.  It always targets prd.
            var ixdetorEnv = ConfigurationLoader.Configuration["IxdetorEnvironment"] ?? "prd";
            environment = ixdetorEnv == "prd" ? LogEnvironment.Production : LogEnvironment.Development;

            return environment;
        }

        /// <summary>
        /// Runs on the thread pool without being awaited. It loads the analytics connection string,
        /// name, password and salt from the steganography database, initializes CyveZoAnalytics
        /// with them, and then tags it with application, market and brand.
        /// </summary>
        private void InitializeAnalytics()
        {
            Task.Run(async () =>
            {
                // Sets Log.Environment to Dev or PRD.
                // This allows us to filter it when querying REAnalytics.
                LogEnvironment logEnvironment = GetLoggerEnvironment();

                // Get Connection String From Steganography;
                ISteganographyService steganographyService = Container.Resolve<ISteganographyService>();
                // Stored as Base64 text; an empty or whitespace value gives a null connection
                // string instead of a decode attempt.
                var connectionStringValueBase64 = await steganographyService.SteganographyDatabaseService.GetStringValueAsync(DatabaseSuffix.NoExtension.ToDatabaseKey("AzureEventHubAnalyticsConnectionString"));
                // This read and decode sit before the try, so an error here ends the task without
                // reaching the logging catch below.
                byte[] connectionStringValue = string.IsNullOrWhiteSpace(connectionStringValueBase64) ? null : Convert.FromBase64String(connectionStringValueBase64);

                byte[] password = null;
                byte[] salt = null;
                byte[] nameValue = null;
                try
                {
                    // Same Base64 handling as the connection string: blank gives null.
                    var nameValueBase64 = await steganographyService.SteganographyDatabaseService.GetStringValueAsync(DatabaseSuffix.NoExtension.ToDatabaseKey("AzureEventHubAnalyticsName"));
                    nameValue = string.IsNullOrWhiteSpace(nameValueBase64) ? null : Convert.FromBase64String(nameValueBase64);
                    // Password and salt are read as raw bytes under the password and salt keys for
                    // "AzureEventHubAnalytics".
                    password = await steganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("AzureEventHubAnalytics"));
                    salt = await steganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("AzureEventHubAnalytics"));

                    // Initialize Analytics
                    await CyveZoAnalytics.Instance.InitializeAsync(connectionStringValue, nameValue, password, salt,
                            logEnvironment)
                        .ConfigureAwait(false);
                    // The three tags come from the "DisplayNameFull", "Market" and "Brand"
                    // application preferences.
                    CyveZoAnalytics.Instance.SetApplication(_ConfigMan.GetApplicationPreference("DisplayNameFull"));
                    CyveZoAnalytics.Instance.SetMarket(_ConfigMan.GetApplicationPreference("Market"));
                    CyveZoAnalytics.Instance.SetBrand(_ConfigMan.GetApplicationPreference("Brand"));
                }
                catch (Exception ex)
                {
                    // Any error while reading secrets or initializing analytics is only logged;
                    // the app keeps running without analytics.
                    _Logger.LogException(ex);
                }
                finally
                {
                    // The name, password and salt buffers are zeroed in place whether or not
                    // initialization succeeded; null buffers are skipped by the conditional
                    // access.
                    nameValue?.AsSpan().Clear();
                    password?.AsSpan().Clear();
                    salt?.AsSpan().Clear();
                }
            });
        }

        /// <summary>
        /// Registers each given view type with the named region through the shared region manager,
        /// in the order passed.
        /// </summary>
        private void RegisterViewsInRegion(string regionName, params Type[] viewTypes)
        {
            IRegionManager regionManager = ContainerLocator.Container.Resolve<IRegionManager>();

            foreach (var viewType in viewTypes)
            {
                regionManager.RegisterViewWithRegion(regionName, viewType);
            }
        }

        /// <summary>
        /// Detaches itself first so the work below runs only on the first Loaded event; this
        /// assumes the sender is Current.MainWindow, which Prism sets in InitializeShell.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Current.MainWindow.Loaded -= MainWindow_Loaded;

            LogRenderingTier();

            // Font sizing starts only after the window has loaded.
            _DynamicFontSizingWPF.Start();
        }

        /// <summary>
        /// Null arguments or a null exception are ignored; otherwise the exception goes to
        /// analytics under the "Exception" key with Category.Error.
        /// </summary>
        private void CyveZoLogger_ExceptionLogged(object sender, EventArgs<Exception> e)
        {
            if (e?.Value != null)
            {
                IDictionary<object, object> properties = new Dictionary<object, object>
                                                         {
                    { "Exception", e.Value }
                                                         };
                CyveZoAnalytics.Instance.Log("Exception", Category.Error, properties);
            }
        }

        private void LogRenderingTier()
        {
            // WPF keeps the rendering tier in the high word of RenderCapability.Tier, so shifting
            // right by 16 gives 0, 1 or 2.
            int renderingTier = (RenderCapability.Tier >> 16);

            string renderStr = string.Empty;

            // A tier outside 0 to 2 leaves the description empty, so only the number is logged.
            switch (renderingTier)
            {
                case 0:
                    renderStr = @"No graphics hardware acceleration.";
                    break;
                case 1:
                    renderStr = @"Some graphics features use graphics hardware acceleration.";
                    break;
                case 2:
                    renderStr = @"Most graphics features use graphics hardware acceleration.";
                    break;
            }

            // The null-conditional call lets this run even if _Logger has not been resolved yet.
            _Logger?.Log($"Rendering Tier {renderingTier} {renderStr}", Category.UserInteraction);
        }

        /// <summary>
        /// Turns on .NET multicore JIT profiling: this run records which methods get compiled, and
        /// later runs use that profile to compile them in the background at startup.
        /// </summary>
        private void ConfigureProfileOptimization()
        {
            // https://www.red-gate.com/simple-talk/dotnet/c-programming/startup-performance-improving-with-jit/

            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            // The profile folder comes from AssemblyInfo.GetDataPath applied to the common
            // application data folder.
            AssemblyInfo info = new AssemblyInfo();
            string path = info.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            ProfileOptimization.SetProfileRoot(path);

            // The profile file is named after the executable, so an entry file "X.exe" gives
            // "X.exe.profile".
            ProfileOptimization.StartProfile(Path.GetFileName(fileVersionInfo.FileName) + ".profile");
        }

        /// <summary>
        /// Called from OnExit. Disposes the assembly resolver, font sizing and analytics, then
        /// detaches the exception forwarder before the logger goes away.
        /// </summary>
        private void Dispose()
        {
            _AssemblyResolver.Dispose();
            _DynamicFontSizingWPF.Dispose();

            CyveZoAnalytics.Instance.Dispose();

            CyveZoLogger.Instance.ExceptionLogged -= CyveZoLogger_ExceptionLogged;
            // The logger is disposed on the thread pool without waiting, so OnExit continues while
            // it runs.
            Task.Run(() => { CyveZoLogger.Instance.Dispose(); });
        }
    }

    /// <summary>
    /// Prism event with a bool payload; StartupAfterSplash subscribes to it, and the handler
    /// unsubscribes on first delivery.
    /// </summary>
    public class StandAloneLoadedEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Plain data holder with settable properties and no logic.
    /// </summary>
    public class FittingProcessInfo
    {
        public bool IsLegacy { get; set; }
        public long PatientId { get; set; }

        /// <summary>
        /// Session id to load or start fitting from
        /// </summary>
        public long? SessionId { get; set; }

        /// <summary>
        /// Patient Guid is used in current architecture to determine the patient and may start at this session date
        /// </summary>
        public Guid? PatientGuid { get; set; }

        /// <summary>
        /// A plain flag with no logic; its meaning is defined by the code that reads it.
        /// </summary>
        public bool StartInLaunchPad { get; set; }

        /// <summary>
        /// The Session Date of the desired session in UTC format
        /// </summary>
        public DateTime? SelectedSessionDate { get; set; }
    }

    /// <summary>
    /// Name and value pair whose ToString gives "Name = Value".
    /// </summary>
    public class ProcessArgument
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            // String concatenation treats null as empty, so Name "mode" with a null Value gives
            // "mode = ".
            return Name + " = " + Value;
        }
    }
}
