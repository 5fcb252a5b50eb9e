// Example host: does the part of 132's web view (a BlazorWebView in the WPF shell) in a browser.
// It registers the web services as WebJALLERIXInterfaceRegistration.InitializeWebServices does,
// by calling the program's own registration methods, on the fitting framework the start registers
// (whose simulation handler starts a simulated product), and serves the Razor App as the root at
// http://127.0.0.1:5080. With the argument "standalone" it does the stand-alone patient program's
// web view instead (141's App), whose pages are the patient manager's.
using AutoMapper;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Connection;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.EllaTor;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.HITest;
using CyveZo.Fuse2.Menu;
using CyveZo.Fuse2.ReceiverConnectionLost;
using CyveZo.Fuse2.SyneNia;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.StandAlone;
using CyveZo.Fuse3.StandAlone.Helper;
using CyveZo.Fuse3.StandAloneData;
using CyveZo.Fuse3.WebHost;
using DRANOZA.Fitting.Core;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using DRANOZA.Fitting.PatientService;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Patients.StandAlone;
using DRANOZA.ProductCatalog;
using DRANOZA.Rfu.Service.Client;
using DRANOZA.Updates.FW.Services;
using DRANOZA.Updates.Services;
using DRANOZA.Web.AccessoryUpdater;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.FirmwareUpdate;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization;
using DRANOZA.Web.RCLImplementations;
using Microsoft.AspNetCore.Components.Web;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using System.IO.Abstractions;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

// As the programs' starts: their folder is the current directory, where ConfigMan finds its data.
Environment.CurrentDirectory = AppContext.BaseDirectory;
var standAlone = args.Contains("standalone");
RCLPackages.IsStandAlone = standAlone;
var builder = WebApplication.CreateBuilder(args);
// The static web assets (_framework/..., _content/<library>/...) from the build output in any
// environment: only Development enables them by itself, and there the start stops (README).
builder.WebHost.UseStaticWebAssets();

var extension = new UnityContainerExtension();
IContainerRegistry registry = extension;
registry.RegisterSingleton<IEventAggregator, EventAggregator>();
registry.RegisterSingleton<IRegionManager, RegionManager>();
registry.RegisterInstance<ICyveZoLogger>(CyveZoLogger.Instance);
registry.RegisterInstance<CyveZo.XPlatform.Logging.Interfaces.ILogger>(CyveZoLogger.Instance);
CyveZo.Fuse3.Logging.Analytics.Analytics.PerformRegistration((t1, t2) => registry.RegisterInstance(t1, t2));
registry.RegisterInstance<CyveZo.Fuse3.Dispatch.Interfaces.IDispatcher>(new InlineDispatcher());
IConfigMan configMan = ConfigMan.Instance;
registry.RegisterInstance(configMan);
IUnityContainer container = extension.Instance;
// As the shell's App.RegisterTypes: the start's state machine, the connection monitor and ConfigMan's services.
SystemStateService.InitializeTypes((t1, t2) => container.RegisterType(t1, t2, new ContainerControlledLifetimeManager()));
container.RegisterType<ISystemStateService, SystemStateService>(new ContainerControlledLifetimeManager());
container.RegisterType<IConnectionMonitor, ConnectionMonitor>(new ContainerControlledLifetimeManager());
ConfigMan.Instance.RegisterServices((type, instance) => registry.RegisterInstance(type, instance), (service, implementation) => registry.Register(service, implementation));
if (standAlone)
{
    // As 141's App.RegisterTypes: the stand-alone data services and the process invokers.
    ServiceRegistrations.RegisterStandAloneDataServices(registry);
    container.RegisterType(typeof(IProcessInvoker), typeof(ProcessInvoker), new InjectionMember[] { });
    container.RegisterType(typeof(IWebJALLERIXProcessInvoker), typeof(WebJALLERIXProcessInvoker), new ContainerControlledLifetimeManager());
}
// The fitting framework and its handlers, as the start's RegistrationState registers them: each
// under every interface it implements.
var framework = container.Resolve<FittingFrameWorkAPI>();
framework.CreateEssentialHandlers(configMan, CyveZoLogger.Instance);
framework.CreateRemainingHandlers(configMan);
foreach (var instance in typeof(FittingFrameWorkAPI).GetProperties().Select(p => p.GetValue(framework)).Prepend(framework).Where(i => i?.GetType().Namespace?.StartsWith("CyveZo") == true))
{
    foreach (var type in instance.GetType().GetInterfaces().Where(t => t.Namespace?.StartsWith("CyveZo") == true))
    {
        container.RegisterInstance(type, instance);
    }
}
// The modules the tools page (/tools) takes from, as the program loads them: the Main group's menu
// registry, SyneNia and receiver monitor, then 293's HITestModeModule, whose HITestInvoker is the
// page's test-device invoker. Their OnInitialized put WPF views in the shell's regions, so only their
// RegisterTypes run here.
foreach (var module in new[] { typeof(MenuModule), typeof(SyneNiaModule), typeof(ReceiverConnectionLostModule), typeof(HITestModeModule) })
{
    ((IModule)container.Resolve(module)).RegisterTypes(registry);
}

var services = builder.Services;
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { { "Peer:Id", string.Empty } }).Build();
services.AddSingleton<IConfiguration>(configuration);
services.AddRazorComponents().AddInteractiveServerComponents();
container.RegisterInstance(typeof(IPreferenceService), configMan.PreferenceServiceNew);
container.RegisterType<IFileSystem, FileSystem>();
container.RegisterInstance(typeof(IMapper), new MapperConfiguration(config => config.AddMaps(
    typeof(ProductCatalogInitializer).Assembly, typeof(PatientServiceInitializer).Assembly)).CreateMapper());
services.AddWebComponents().
    AddWebpageActionRequest(container).
    AddPatientServices(container).
    AddProductCatalog(container).
    AddRCLImplementations(container).
    RegisterPreferences(configMan.PreferenceServiceNew).
    RegisterUpdateServices(options => options.ServiceAsSingleton = true).
    UseStandAlone().
    UseFittingEngine().
    AddAccessoryUpdater().
    RegisterRfuServiceClient(options => options.ServiceAsSingleton = true).
    RegisterUpdatesFWServices(configuration, options => options.ServiceAsSingleton = true).
    UseDeviceAccess(options => options.ServiceAsSingleton = true).
    UseLocalization(options => options.RegisterCultureServiceAsSingleton = true).
    AddFirmwareUpdateServices();
services.AddScoped<DRANOZA.Fitting.MainNavigation.INavigationHandler, DRANOZA.Fitting.MainNavigation.NavigationHandler>();
// WMI's USB events are Windows only.
services.AddSingleton<ICommunicationDeviceMonitor, NoUsbDeviceMonitor>();

// The start's background phases (configuration, preferences), as App runs them.
_ = JALLERIXBackgroundService.ExecutePhase1().ContinueWith(t => JALLERIXBackgroundService.ExecutePendingPhases());

var app = builder.Build();
// As MainWebShell's view model once the web view has its provider: the patient data and updates
// services' start-up actions (phases 2 and 3).
await app.Services.InitializeRCLServicesAsync(extension);
app.MapStaticAssets();
app.UseAntiforgery();
app.MapRazorComponents<Host>().AddInteractiveServerRenderMode().AddAdditionalAssemblies(RCLPackages.GetPackagesAssemblies().ToArray());
app.Run("http://127.0.0.1:5080");
