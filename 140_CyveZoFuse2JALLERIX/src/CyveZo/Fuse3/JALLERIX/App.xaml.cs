using CefSharp;
using CefSharp.Wpf;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.JALLERIX;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using CyveZo.Fuse2.JALLERIX.Views;
using CyveZo.Fuse2.JALLERIX.Views.Sidebar;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.Prism.Extension;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.Prism.PrismExtension.Regions.Behaviors;
using CyveZo.Fuse2.RegionAdapters;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.WPF;
using CyveZo.Fuse3.Exceptions.WPF;
using CyveZo.Fuse3.IconPack.WPF;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Analytics.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Native.Extensions;
using CyveZo.Fuse3.OpenTok.CefSharp;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme.JALLERIX;
using CyveZo.Fuse3.Theme.JALLERIX.Extensions;
using CyveZo.Fuse3.Theme.WPF;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Configuration;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using Unity;
using Unity.Lifetime;
using WinAPI = CyveZo.Fuse2.JALLERIX.WinAPI;

namespace CyveZo.Fuse3.JALLERIX
{
    /// <summary>
    /// The application class for the JALLERIX application.
    /// </summary>
    public partial class App : PrismApplication
    {
        private const string FatalErrorTitle = "10808";
        private const string FatalErrorMessage = "10809";
        private const string WEB_UPDATE_ARG = "-w"; // web update argument that indicates the JALLERIX is running hidden waiting for web download update
        private const string FROM_LEGACY = "fromlegacy"; // legacy hardware

        private readonly BrandConstant? _BrandPrefix;
        private readonly IDictionary<string, int> _ExceptionDictionary;
        private readonly EvaluationRunner _EvaluationRunner;

        private IEventAggregator _EventAggregator;
        private IRegionManager _RegionManager;
        private ICyveZoLogger _Logger;
        private IConfigMan _ConfigMan;
        private IContainerRegistry _ContainerRegistry;

        // Declared these globally as well to allow dispose
        private IStringServiceManager _StringServiceManager;
        private AssemblyResolver _AssemblyResolver;

        // Store startup args globally so it can be accessed when needed.
        private StartupEventArgs _StartupEventArgs;
        private bool _IsCefInitialized;

        private bool _CompleteMarketUpdateOnShutdown;
        private string _DownloadedMarket;

        public static GlobalThemeLoader GlobalThemeLoader { get; private set; }

        public Action CloseSplashAction { get; private set; }

        /// <summary>
        /// Static constructor that is called before the instance constructor.
        /// </summary>
        static App()
        {
            AppContext.SetSwitch("Switch.MS.Internal.DoNotUseCulturePreservingDispatcherOperations", true);
        }

        /// <summary>
        /// Constructor that takes an action to use to close the splash.
        /// </summary>
        /// <param name="closeSplashAction">
        /// An action to use to close the splash.
        /// </param>
        public App(Action closeSplashAction = null)
        {
            CloseSplashAction = closeSplashAction;

            ConfigureProfileOptimization();

            _BrandPrefix = Branding.GetBrandConstant();
            InitializeLogger();

            // Initialize Exception Handling after logger
            ExceptionHandler.Initialize(CyveZoLogger.Instance);

            RegisterStartupActions();

            _ExceptionDictionary = new Dictionary<string, int>();
        }

        public void ShowErrorMessage(Brand? brand = default)
        {
            string title = _StringServiceManager.GetString(FatalErrorTitle).StringValue;
            string message = _StringServiceManager.GetString(FatalErrorMessage).StringValue;
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Check if there is already a running instance
            var args = Environment.GetCommandLineArgs();
            _ConfigMan = ConfigMan.Instance;
            var currentProcessName = _ConfigMan.GetApplicationPreference("PreviousProcessName");
            var isExist = currentProcessName.IsProcessExist();
            if (isExist)
            {
                if (!args.Any(x => x == FROM_LEGACY))
                {
                    Environment.Exit(0);
                }
            }

            var brandPostfix = _BrandPrefix.HasValue ? _BrandPrefix.Value.ToString() : string.Empty;
            WinAPI.SetCurrentProcessExplicitAppUserModelID($"CyveZo.JALLERIX.{brandPostfix}");


            // Store startup args so it can be accessed when needed.
            _StartupEventArgs = e;
            // assembly resolver that resolves some of the common reference assemblies common to each child app
            _AssemblyResolver = new AssemblyResolver(Current.Dispatcher);

            // Add References for Noah and other referenced apps?
            _AssemblyResolver.AssemblyResolverCollection.Add(
                new KeyValuePair<string, string>(
                    NoahConstants.NOAHClientCore,
                    NoahConstants.InstallPath));
            _AssemblyResolver.AssemblyResolverCollection.Add(
                new KeyValuePair<string, string>(
                    NoahConstants.NOAHClientIF,
                    NoahConstants.InstallPath));

            SetCurrentDirectory();

            var brand = _BrandPrefix.HasValue ? BrandMetadataMapper.GetBrandMetadataByBrandConstant(_BrandPrefix.Value).Brand.ToBrandNamespace() : BrandNamespace.ToBrandNamespace();
            GlobalThemeLoader = new GlobalThemeLoader(
                brand,
                true, // coloredLineIconResources
                true, // fontIcon
                true, // generic
                true, // iconFonts
                true, // icons
                true, // icons2
                true, // iconTabResources
                true, // iconTitleBarResources
                true, // menuResources
                true, // tabResources
                CyveZoLogger.Instance);
            GlobalThemeLoader.LoadTheme();

            // Update default image scaling quality settings
            FadingImage.OverrideBitmapScalingMode = BitmapScalingMode.Linear;
            FadingImage.OverrideEdgeMode = EdgeMode.Unspecified;

            GlobalThemeLoader.UpdateImageQuality(FadingImage.OverrideBitmapScalingMode.Value, FadingImage.OverrideEdgeMode.Value);

            // Initialize the JALLERIXBackgroundService & startup the fitting software after onstartup
            // Queueing the Phase1 and starting the app. The Phase1 will actually executed after the homescreendiscovery API
            StartApp().Await();
            JALLERIXBackgroundService.ExecutePhase1().Await();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            RunOnUIThread(Dispose);

            base.OnExit(e);
        }
        #region OVERRIDE METHODS

        /// <summary>
        /// Handles custom shell creation.
        /// </summary>
        /// <returns>
        /// The window to be handled to the framework.
        /// </returns>
        protected override Window CreateShell()
        {
            ViewModelLocator.AutoWireViewModelProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(false));

            var shellView = ContainerLocator.Container.Resolve<ShellView>();

            if (Environment.GetCommandLineArgs().Any(arg => arg.Contains(WEB_UPDATE_ARG)))
            {
                // hide window
                shellView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                shellView.WindowState = WindowState.Maximized;
                shellView.AllowsTransparency = true; // turn on transparency
                shellView.WindowStyle = WindowStyle.None; // remove title bar and borders
                shellView.Opacity = 0;
            }

            shellView.CloseSplashAction = CloseSplashAction;

            shellView.Loaded += MainWindow_Loaded;

            return shellView;
        }

        /// <summary>
        /// Invoked after the Shell is created and initialized. This method is not called the framework.
        /// Derived classes can override this method to customize the MainWindow and shell.
        /// </summary>
        /// <param name="shell">The already initlialized shell instance.</param>
        protected override void InitializeShell(Window shell)
        {
            base.InitializeShell(shell);

            //Register cyveZoWindow for startup view
            _ContainerRegistry.RegisterInstance<ICyveZoWindow>(shell as ICyveZoWindow);

            RegisterViews();

            _ = Dispatcher.BeginInvoke(new Action(() =>
            {
                var session = shell as ICyveZoWindow;
                if (session != null)
                {
                    session.WindowTitle = new ObjectName(-1, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
                    _EvaluationRunner?.UpdateWindowTitle(shell);
                }

                IconPackWPF.Initialize();
            }));

            var mainWindow = (ShellView)shell;

            mainWindow.SetupViewModel();
        }

        /// <summary>
        /// Called when the Prism framework is intialized.
        /// </summary>
        protected override void OnInitialized()
        {

        }

        /// <summary>
        /// Registers the program's own types: the logger and analytics, the Fuse3 layers, the region behaviors and
        /// the view registry of the shell, the system menus, and the configuration with its services.
        /// </summary>
        /// <param name="containerRegistry">The container of the application.</param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _ContainerRegistry = containerRegistry;

            _ContainerRegistry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
            // The parts that log through the shared logger contract (322's XPS runner and mute view model) get the same logger.
            _ContainerRegistry.RegisterInstance<CyveZo.XPlatform.Logging.Interfaces.ILogger>(CyveZoLogger.Instance);
            CyveZo.Fuse3.Logging.Analytics.Analytics.PerformRegistration((t1, t2) => { _ContainerRegistry.RegisterInstance(t1, t2); });
            CyveZo.Fuse3.Dispatch.WPF.DispatchWPF.PerformRegistration((t1, t2) => { _ContainerRegistry.RegisterInstance(t1, t2); });
            CyveZo.Fuse3.IconPack.IconPack.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Material.Material.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Bindable.WPF.BindableWPF.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Controls.Extended.ControlsExtended.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Presentation.Presentation.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Component.Component.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });
            CyveZo.Fuse3.Pattern.Pattern.PerformRegistration((t1, t2) => { _ContainerRegistry.Register(t1, t2); });

            var container = _ContainerRegistry.GetContainer();
            container.RegisterType(typeof(IRegionBehaviorFactory), typeof(CyveZoRegionBehaviorFactory), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IRegionNavigationContentLoader), typeof(CyveZoContentLoader), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IRegionViewRegistry), typeof(CyveZoViewRegistry), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(ISystemMenusProvider), typeof(SystemMenusProvider), new ContainerControlledLifetimeManager());
            // The state machine's states and the services StartFittingSoftware runs on.
            CyveZo.Fuse2.EllaTor.SystemStateService.InitializeTypes((t1, t2) => container.RegisterType(t1, t2, new ContainerControlledLifetimeManager()));
            container.RegisterType<ISystemStateService, CyveZo.Fuse2.EllaTor.SystemStateService>(new ContainerControlledLifetimeManager());
            container.RegisterType<CyveZo.Fuse2.UndoRedoService.Interfaces.IUndoRedoService, CyveZo.Fuse2.UndoRedoService.UndoRedoService>(new ContainerControlledLifetimeManager());
            // The hosts' helper that every host (NoahModule's, XMLModule's) takes, before any host group loads.
            container.RegisterType<CyveZo.Fuse2.Hosts.Interfaces.IHostHelper, CyveZo.Fuse2.HostData.HostHelper>(new ContainerControlledLifetimeManager());
            // The connection flow (275): its invoker and contexts, one a flow, and the one monitor of a lost connection.
            container.RegisterType<IConnectionInvoker, CyveZo.Fuse2.Connection.ConnectionInvoker>();
            container.RegisterType<CyveZo.Fuse2.Connection.ConnectionStateMachine.IConnectionContext, CyveZo.Fuse2.Connection.ConnectionStateMachine.ConnectionContext>();
            container.RegisterType<CyveZo.Fuse2.Connection.ConnectLostStateMachine.IConnectionLostContext, CyveZo.Fuse2.Connection.ConnectLostStateMachine.ConnectionLostContext>();
            container.RegisterType<IConnectionMonitor, CyveZo.Fuse2.Connection.ConnectionMonitor>(new ContainerControlledLifetimeManager());
            // The express fit flow (287), started as the connection flow is: its invoker and its context, one a flow.
            container.RegisterType<IExpressFitInvoker, CyveZo.Fuse2.ExpressFit.ExpressFitInvoker>();
            container.RegisterType<CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.IExpressFitContext, CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.ExpressFitContext>();

            _Logger = Container.Resolve<ICyveZoLogger>();
            _EventAggregator = Container.Resolve<IEventAggregator>();
            _RegionManager = Container.Resolve<IRegionManager>();

            // ConfigMan registers its own services through two callbacks: the first for instances
            // and the second for type mappings.
            _ContainerRegistry.RegisterInstance(_ConfigMan);
            ConfigMan.Instance.RegisterServices((type, instance) => { containerRegistry.RegisterInstance(type, instance); }, (service, implementation) => { containerRegistry.Register(service, implementation); });
            _StringServiceManager = _ConfigMan.StrServiceManager;

            _EventAggregator.GetEvent<CompletingMarketUpdateEvent>().Subscribe(OnCompleteMarketUpdateRequest);
            _EventAggregator.GetEvent<ShuttingDownEvent>().Subscribe(OnShutDownRequest);
        }

        /// <summary>
        /// Configures the <see cref="IRegionAdapterMappings"/>.
        /// </summary>
        /// <param name="regionAdapterMappings">The <see cref="IRegionAdapterMappings"/> instance.</param>
        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);

            regionAdapterMappings.RegisterMapping(
                typeof(CyveZo.Fuse2.Controls.Navigation.Navigation),
                Container.Resolve<NavigationRegionAdapter>());

            regionAdapterMappings.RegisterMapping(
                typeof(System.Windows.Controls.ContentPresenter),
                Container.Resolve<ContentPresenterRegionAdapter>());

            regionAdapterMappings.RegisterMapping(
                typeof(System.Windows.Controls.TabControl),
                Container.Resolve<TabControlRegionAdapter>());
        }

        /// <summary>
        /// Initializes the Prism application modules.
        /// </summary>
        protected override void InitializeModules()
        {
            base.InitializeModules();
            IMenuProviderRegistry menuProviderRegistry = Container.Resolve<IMenuProviderRegistry>();

            menuProviderRegistry.RegisterProvider<ISystemMenusProvider>();
            _EvaluationRunner?.InitializeModules();
        }

        /// <summary>
        /// Creates the <see cref="IModuleCatalog" /> used by Prism.
        /// </summary>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            return new CyveZoModuleConfigurationCatalog(CyveZoLogger.Instance);
        }

        /// <summary>
        /// Configures the default region behaviors for the <see cref="IRegionBehaviorFactory"/> used by Prism.
        /// </summary>
        /// <param name="regionBehaviors">The <see cref="IRegionBehaviorFactory"/> instance.</param>
        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);
            CyveZoRegionBehaviorFactory regionBehaviorFactory = regionBehaviors as CyveZoRegionBehaviorFactory;

            // Removing the AutoPopulate behavior removes default navigation views (pane and top bars)
            regionBehaviorFactory.RemoveBehavior("AutoPopulate");
            regionBehaviorFactory.AddBehaviors(
                typeof(DisposeClosedViewsBehavior),
                typeof(LazyInitializeBehavior),
                typeof(RegionContextAwareBehavior),
                typeof(ClearInnerRegionsBehavior),
                typeof(CyveZoPopulateRegionBehavior),
                typeof(SyncNavigationBehavior),
                typeof(NavigateViewsInPendingBehavior),
                typeof(CyveZoLoadedRegionViewBehavior));
        }

        #endregion //OVERRIDE METHODS

        #region Private Methods

        private void RegisterStartupActions()
        {
            JALLERIXBackgroundService.Initialize(s => CyveZoLogger.Instance.Log(s, Category.Info));

            JALLERIXBackgroundService.RegisterAction(() => Task.Run(InitializeAnalytics), nameof(InitializeAnalytics));

            // Phase 1 runs from OnStartup, before the queued base.OnStartup has run RegisterTypes; queued
            // on the dispatcher behind it, this finds the container registry set, and sets up CefSharp
            // on the UI thread.
            JALLERIXBackgroundService.RegisterAction(() =>
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (_ContainerRegistry != null)
                    {
                        IUnityContainer container = _ContainerRegistry.GetContainer();

                        OpenTok.OpenTokInit.PerformRegistration(
                            (t1, t2) => container.RegisterType(t1, t2),
                            InitializeCefSharpWPFSettings);
                    }
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
            }).Task, "OpenTokInitRegistration");
        }

        private void SetCurrentDirectory()
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().Location).LocalPath);
        }

        private async Task StartApp()
        {
            var startupTime = DateTime.Now;

            await Dispatcher.InvokeAsync(
                    () => base.OnStartup(_StartupEventArgs), DispatcherPriority.Send);

            var endTime = DateTime.Now.Subtract(startupTime);
            _Logger?.Log($"OnStartup took {endTime.TotalSeconds} Seconds", Category.Info);

            await StartFittingSoftware().ConfigureAwait(false);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Loaded -= MainWindow_Loaded;
            if (_EvaluationRunner?.Start() != true)
            {
                LogRenderingTier();
            }
        }

        // Start tracking binding errors
        // Only for Debug; Causes performance issues
        private void StartBindingTraceListener()
        {
#if DEBUG
            BindingTraceListener.StartListening(_Logger);
#else
            BindingTraceListener.StartListening(_Logger, SourceLevels.Off);
#endif
        }

        /// <summary>
        /// Register views specific to each brand
        /// </summary>
        private void RegisterViews()
        {
            // Register views that are not dependent on iHDLLib evaluation being complete
            RegisterMainViews();

            //Register the views of each brand after clean up
            PerformSidePanelRegistration();
        }

        private void RegisterMainViews()
        {
            _RegionManager?.RegisterViewWithRegion(RegionNames.ShellContent, typeof(MainView));
            _RegionManager?.RegisterViewWithRegion(RegionNames.MainSystemContent, typeof(MainSystemContentView));
        }

        private void OnHostLoadCompleted(EventArgs e)
        {
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            PerformSidePanelRegistration();
        }

        private void PerformSidePanelRegistration()
        {
            _RegionManager.RegisterViewWithRegion(SidebarRegionNames.SidebarOpenedRegion, typeof(SidebarOpenedView));
            _RegionManager.RegisterViewWithRegion(SidebarRegionNames.SidebarClosedRegion, typeof(SidebarClosedView));
            _RegionManager.RegisterViewWithRegion(SidebarRegionNames.SidebarOpenedCloseRegion, typeof(CloseSidebarSectionView));
            _RegionManager.RegisterViewWithRegion(SidebarRegionNames.SidebarClosedIconsRegion, typeof(OpenSidebarIconView));
        }

        private void OnCompleteMarketUpdateRequest(string downloadedMarket)
        {

            _CompleteMarketUpdateOnShutdown = false;
            _DownloadedMarket = string.Empty;
            if (string.IsNullOrEmpty(downloadedMarket))
            {
                _Logger?.Log($"Market update download file is invalid...", Category.Error);
                return;
            }

            // Check if any of the update files (.mkt or .pref) exist
            if (!File.Exists(downloadedMarket))
            {
                _Logger?.Log($"Market update download file does not exist...", Category.Error);
                return;
            }

            _CompleteMarketUpdateOnShutdown = true;
            _DownloadedMarket = downloadedMarket;
        }
        private void OnShutDownRequest(ShutDownRequest shutdownRequest)
        {
            try
            {
                //jallerix-1547
                if (_CompleteMarketUpdateOnShutdown)
                {
                    _CompleteMarketUpdateOnShutdown = false;
                    _Logger?.Log("Completing market update on shutdown...", Category.Debug);
                    var downloadedMarket = _DownloadedMarket;

                    bool isMktUpdate = true;
                    // Check if it's a .pref file (download does not generate a .mkt file for extended content)
                    var extension = System.IO.Path.GetExtension(downloadedMarket);
                    if (extension.ToLower() == ".pref")
                    {
                        isMktUpdate = false;
                    }

                    if (isMktUpdate)
                    {
                        // Determine which update files exist
                        bool hasMktUpdate = true;
                        bool hasPrefUpdate = true;

                        if (!File.Exists(downloadedMarket))
                        {
                            _Logger?.Log($"Market update mkt not found: {downloadedMarket}", Category.Warn);
                            hasMktUpdate = false;
                        }
                        var prefUpdate = downloadedMarket.Replace(".mkt", ".pref", StringComparison.OrdinalIgnoreCase);
                        if (!File.Exists(prefUpdate))
                        {
                            _Logger?.Log($"Market update pref not found: {prefUpdate}", Category.Warn);
                            hasPrefUpdate = false;
                        }

                        if (!hasMktUpdate && !hasPrefUpdate)
                        {
                            _Logger?.Log("None of the Market update files were found.", Category.Error);
                        }
                        else
                        {
                            // Process the available update files
                            if (hasMktUpdate)
                            {
                                ProcessDownloadedFile(downloadedMarket);
                            }
                            if (hasPrefUpdate)
                            {
                                ProcessDownloadedFile(prefUpdate);
                            }
                            //End process the available update files
                        }
                    }
                    else
                    {
                        // For the case of Extended pref update
                        if (File.Exists(downloadedMarket))
                        {
                            ProcessDownloadedFile(downloadedMarket);
                        }
                        else
                        {
                            _Logger?.Log($"Market update pref not found: {downloadedMarket}", Category.Warn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            if (shutdownRequest == ShutDownRequest.ExplicitTermination)
            {
                RunOnUIThread(Dispose);
            }
        }
        private void ProcessDownloadedFile(string downloadedMarket)
        {
            try
            {
                var marketsDir = Path.GetDirectoryName(downloadedMarket);
                var extension = Path.GetExtension(downloadedMarket).TrimStart('.');
                var marketFilePath = Path.Combine(marketsDir, $"Market.{extension}");
                var marketBackupDir = marketsDir;

                var backupMarketFilePath = Path.Combine(marketBackupDir, $"Market-{DateTime.UtcNow.Ticks}.{extension}");

                _Logger.Log($"Replacing with update and backing up to {backupMarketFilePath}...", Category.Debug);

                // File replacement with backup
                try
                {
                    if (File.Exists(marketFilePath))
                    {
                        File.Replace(downloadedMarket, marketFilePath, backupMarketFilePath, ignoreMetadataErrors: true);
                        _Logger.Log($"Market file replaced successfully with backup at {backupMarketFilePath}", Category.Debug);
                    }
                    else
                    {
                        File.Move(downloadedMarket, marketFilePath, true);
                        _Logger.Log($"Market file moved successfully (no existing file to backup)", Category.Debug);
                    }
                }
                catch (Exception replaceEx)
                {
                    _Logger.Log($"Will try Fallback next - Failed to replace market file: {replaceEx.Message}", Category.Error);
                    try
                    {
                        // Attempt fallback: Copy file instead (bypasses some lock restrictions if Delete is allowed)
                        File.Copy(downloadedMarket, marketFilePath, true);
                        _Logger.Log("Market file copied successfully (fallback method)", Category.Debug);

                        File.Delete(downloadedMarket);
                        _Logger.Log($"Original downloaded file cleaned up", Category.Info);
                    }
                    catch (Exception retryEx)
                    {
                        _Logger.Log($"Fallback operation also failed: {retryEx.Message}", Category.Error);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger?.LogException(ex);
            }
        }

        private async Task StartFittingSoftware()
        {
            try
            {
                // Only getting the root of the current assembly directory
                var assemblyUri = new Uri(Assembly.GetEntryAssembly().Location);

                var configFilePath = assemblyUri.LocalPath + ".config";
                if (!File.Exists(configFilePath))
                {
                    _Logger?.Log(".config file not found: " + configFilePath, Category.Error);
                }

                var selectedPatientId = Environment.GetCommandLineArgs().FirstOrDefault(x => !x.EndsWith("exe") && !x.EndsWith("dll")) ?? string.Empty;

                var systemStateServiceCtrl = Container.Resolve<ISystemStateService>() as ISystemStateService;
                systemStateServiceCtrl.Ready += SystemStateService_Ready;
                await systemStateServiceCtrl.StartFittingSoftware(selectedPatientId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private void SystemStateService_Ready(object sender, EventArgs e)
        {
            _Logger.Log($"SystemStateService is ready", Category.Info);
            var systemStateServiceCtrl = sender as ISystemStateService;
            if (systemStateServiceCtrl != null) systemStateServiceCtrl.Ready -= SystemStateService_Ready;

            // BackgroundService execution is queued after the SystemStateService is ready
            JALLERIXBackgroundService.Phase1.ContinueWith(t => JALLERIXBackgroundService.ExecutePendingPhases()).Await();
        }

        private void Dispose()
        {
            foreach (Window window in Application.Current.Windows)
            {
                window.Hide();
            }

            // Bring out to front the rvhosthandler so it will not be hung on application exit
            ProcessExtensions.BringToFront(Assembly.GetExecutingAssembly().GetName().Name + "SA");

            _EvaluationRunner?.Dispose();

            // Call ShellViewModel dispose
            var shellVM = (Application.Current.MainWindow as FrameworkElement)?.DataContext as ShellViewModel;
            if (shellVM != null)
            {
                shellVM.DisposeViewModel();
                shellVM.Dispose();
            }

            if (_IsCefInitialized)
            {
                if (Cef.IsInitialized == true)
                {
                    Cef.ShutdownWithoutChecks();
                }
            }

            _AssemblyResolver.Dispose();
            BindingTraceListener.StopListening();

            _EventAggregator.GetEvent<CompletingMarketUpdateEvent>().Unsubscribe(OnCompleteMarketUpdateRequest);
            _EventAggregator.GetEvent<ShuttingDownEvent>().Unsubscribe(OnShutDownRequest);

            CyveZoAnalytics.Instance.Dispose();

            CyveZoLogger.Instance.ExceptionLogged -= CyveZoLogger_ExceptionLogged;
            CyveZoLogger.Instance.Dispose();
        }

        private void RunOnUIThread(Action action)
        {
            Dispatcher.Invoke(action);
        }

        private void InitializeCefSharpWPFSettings()
        {
            // Set Cache Path
            var cachePath = string.Empty;

            try
            {
                cachePath = Path.Combine(
                    new AssemblyInfo().GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)),
                    "CefSharp");
                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                }
            }
            catch (Exception ex)
            {
                _Logger?.Log($"{nameof(CefSettings.CachePath)} failed to be created | {ex}", Category.Debug);
                cachePath = string.Empty;
            }

            var settings = new CefSettings()
            {
                LogSeverity = LogSeverity.Verbose,
            };

            try
            {
                bool isRemoteEnabled = Convert.ToBoolean(Convert.ToInt32(_ConfigMan.GetApplicationPreference("RemoteDebugging:Allow")));
                if (isRemoteEnabled)
                {
                    if (int.TryParse(_ConfigMan.GetApplicationPreference("RemoteDebugging:CefPort"), out int remoteDebuggingPort))
                    {
                        settings.RemoteDebuggingPort = remoteDebuggingPort;
                        _Logger?.Log("RemoteDebugging", $"RemoteDebuggingPort {remoteDebuggingPort} for CefSharp", Category.Debug);
                    }
                }
                else
                {
                    _Logger?.Log("RemoteDebugging", "RemoteDebugging Disabled for CefSharp", Category.Info);
                }
            }
            catch (Exception ex)
            {
                _Logger?.LogException(ex);
            }

            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            settings.CefCommandLineArgs.Add("allow-universal-access-from-files");
            settings.CefCommandLineArgs.Add("allow-file-access-from-files");

            if (!string.IsNullOrWhiteSpace(cachePath))
            {
                settings.CachePath = cachePath;
                settings.RootCachePath = cachePath;
            }

            settings.RegisterScheme(new CefCustomScheme()
            {
                SchemeName = EmbededResourceSchemeHandlerFactory.SchemeName,
                DomainName = EmbededResourceSchemeHandlerFactory.DomainName,
                SchemeHandlerFactory = new EmbededResourceSchemeHandlerFactory()
            });

            try
            {
                _IsCefInitialized = Cef.Initialize(settings);
                if (_IsCefInitialized)
                {
                    _Logger?.Log("Cef loaded successfully", Category.Debug);
                }
            }
            catch (Exception ex)
            {
                _IsCefInitialized = false;
                _Logger?.Log($"{nameof(Cef)} failed to load | {ex}", Category.Error);
            }
        }

        private void InitializeLogger()
        {
            CyveZoLogger.Instance.ExceptionLogged += CyveZoLogger_ExceptionLogged;
            CyveZoLogger.Instance.Brand = _BrandPrefix?.ToString();
        }

        private LogEnvironment GetLoggerEnvironment()
        {
            // Base should be set to unknown.
            var result = LogEnvironment.Unknown;

            var config = ConfigurationLoader.Configuration;

            var env = config["IxdetorEnvironment"] ?? "prd";
            result = env == "prd" ? LogEnvironment.Production : LogEnvironment.Development;

            return result;
        }

        private void InitializeAnalytics()
        {
            CyveZoAnalytics.Instance.SetEnvironment(GetLoggerEnvironment());
            CyveZoAnalytics.Instance.SetApplication(_ConfigMan.GetApplicationPreference("DisplayNameFull"));
            CyveZoAnalytics.Instance.SetMarket(_ConfigMan.GetApplicationPreference("Market"));
            CyveZoAnalytics.Instance.SetBrand(_ConfigMan.GetApplicationPreference("Brand"));
        }

        private void LogRenderingTier()
        {
            // Get the rendering tier. The rendering tier is actually in the upper 16 bits
            var renderingTier = RenderCapability.Tier >> 16;
            string message = string.Empty;
            switch (renderingTier)
            {
                case 0:
                    message = "No graphics hardware acceleration.";
                    break;
                case 1:
                    message = "Some graphics features use graphics hardware acceleration.";
                    break;
                case 2:
                    message = "Most graphics features use graphics hardware acceleration.";
                    break;
            }

            _Logger?.Log($"Rendering Tier {renderingTier} {message}", Category.Debug);
        }

        private void ConfigureProfileOptimization()
        {
            var info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            string profilePath = new AssemblyInfo().GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)); ;

            ProfileOptimization.SetProfileRoot(profilePath);
            ProfileOptimization.StartProfile(Path.GetFileName(info.FileName) + ".profile");
        }

        private void CyveZoLogger_ExceptionLogged(object sender, CyveZo.Fuse3.Shared.Common.EventArgs<Exception> e)
        {
            if (e?.Value != default)
            {
                var skipLog = false;
                var stackTrace = e.Value.StackTrace?.Trim();
                if (!string.IsNullOrWhiteSpace(stackTrace))
                {
                    stackTrace = (stackTrace.Length <= 100 ? stackTrace : stackTrace.Substring(0, 100));

                    if (!string.IsNullOrWhiteSpace(stackTrace))
                    {
                        if (!_ExceptionDictionary.ContainsKey(stackTrace))
                        {
                            _ExceptionDictionary.Add(stackTrace, 0);
                        }
                        else if (_ExceptionDictionary[stackTrace] > 10)
                        {
                            skipLog = true;
                        }
                        else
                        {
                            _ExceptionDictionary[stackTrace]++;
                        }
                    }
                }

                if (!skipLog)
                {
                    IDictionary<object, object> dimensions = new Dictionary<object, object>
                                        {
                                            { "Exception", e.Value }
                                        };
                    CyveZoAnalytics.Instance.Log("Exception", Category.Error, dimensions);
                }
            }
        }

        #endregion Private Methods
    }
}
