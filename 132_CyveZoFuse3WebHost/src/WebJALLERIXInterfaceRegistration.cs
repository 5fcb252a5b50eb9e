/*
 * Builds the Microsoft dependency-injection provider behind the embedded web UI and bridges it
 * with the Unity container the desktop app uses. InitializeWebServices fills a ServiceCollection
 * with logging, web components and domain services, stores the built provider as the "services"
 * application resource, and shares a few instances in both directions. It also schedules two
 * background actions and subscribes to a system-initialized event. That event's handler links the
 * device session's fitting session to the fitting API connection handler and then clears the
 * stored container. Static fields carry the container and logger between these calls.
 */
using AutoMapper;
using DRANOZA.Business.Packages.Common;
using DRANOZA.Fitting.Core;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Fitting.PatientService;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Updates.FW.Services;
using DRANOZA.Updates.Services;
using DRANOZA.Web.AccessoryUpdater;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.FirmwareUpdate;
using DRANOZA.Web.Localization;
using DRANOZA.Web.RCLImplementations;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.WebHost;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using DRANOZA.Fitting.Preferences;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Windows.Threading;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.ProductCatalog;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using DRANOZA.Rfu.Service.Client;
using DRANOZA.ProductCatalog.MapperProfiles;



namespace CyveZo.Fuse3.WebHost
{
    public static class WebJALLERIXInterfaceRegistration
    {
        /// <summary>
        /// Held only until the system-initialized event has been handled, then set to null.
        /// </summary>
        private static IUnityContainer _Container;
        private static DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces.IAccessoryUpdateManager _AccessoryUpdateManager;
        /// <summary>
        /// Read later by GetRfuFolders, when the background action runs.
        /// </summary>
        private static ICyveZoLogger _Logger;

        public static void InitializeWebServices(this IUnityContainer container, IConfigMan configMan, ICyveZoLogger logger)
        {
            // Any failure during setup is logged and swallowed, so the caller carries on even if
            // the "services" resource was never added.
            try
            {
                _Container = container;
                // ConfigMan set here is read again by GetRfuFolders.
                Mapping.ConfigMan = configMan;
                _Logger = logger;
                Mapping.StringServiceManager = configMan.StrServiceManager;
                IServiceCollection services = new ServiceCollection();

                // Registers an IConfiguration singleton that holds the peer id. The same object is
                // passed to RegisterUpdatesFWServices below and filled further by
                // UpdateConfigurationAfterPreferences.
                var configuration = CreateConfigurations(services);

                services.AddWpfBlazorWebView();

                // Every framework log at Trace or above is routed to the host logger through
                // WebLogger.
                services.AddLogging(logging =>
                {
                    logging.AddProvider(new WebLoggingProvider(container.Resolve<ICyveZoLogger>()));
                    logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
                });

                container.RegisterInstance(typeof(IPreferenceService), configMan.PreferenceServiceNew);
                container.RegisterType<IFileSystem, FileSystem>();
                // IMapper is in the container before the chain below, whose calls receive the
                // container.
                SetupAutoMapper(container);
                // Each extension returns the collection, so the calls chain. The option callbacks
                // set the singleton flags, making those services live as long as the provider.
                services.AddWebComponents().
                    AddWebpageActionRequest(container).
                    AddPatientServices(container).
                    AddProductCatalog(container).
                    AddRCLImplementations(container).
                    RegisterPreferences(configMan.PreferenceServiceNew).
                    RegisterUpdateServices(options =>
                    {
                        options.ServiceAsSingleton = true;
                    }).
                    UseStandAlone().
                    UseFittingEngine().
                    AddAccessoryUpdater().
                    RegisterRfuServiceClient(options =>
                    {
                        options.ServiceAsSingleton = true;
                    }).
                    RegisterUpdatesFWServices(configuration, options =>
                    {
                        options.ServiceAsSingleton = true;
                    }).
                    UseDeviceAccess(options =>
                    {
                        options.ServiceAsSingleton = true;
                    }).
                    UseLocalization(options =>
                    {
                        options.RegisterCultureServiceAsSingleton = true;
                    }).
                    AddFirmwareUpdateServices();
                // Scoped, so each scope created from the provider gets its own navigation handler.
                services.AddScoped<DRANOZA.Fitting.MainNavigation.INavigationHandler, DRANOZA.Fitting.MainNavigation.NavigationHandler>();

                // The provider is built once here. Anything added to services after this line
                // would not be seen by it.
                var serviceProvider = services.BuildServiceProvider();
                // Application resources are touched on the UI thread through the dispatcher,
                // because this method may run on another thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.Resources.Add("services", serviceProvider);
                }));
                RegisterWebTypesInUnityContainer(container, serviceProvider);
                IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();
                // The handler runs once: it unsubscribes itself and clears the stored container.
                eventAggregator.GetEvent<SystemInitializationStateCompletedEvent>().Subscribe(SystemInitializedEventHandler);
                // Both actions are registered by name for Phase4, and each starts its work on the
                // thread pool.
                JALLERIXBackgroundService.RegisterAction(() => Task.Run(() =>
                {
                    // Adds the RFU folder lists to the IConfiguration registered earlier, once
                    // this phase is reached.
                    serviceProvider.UpdateConfigurationAfterPreferences();
                }), "UpdateConfigurationAfterPreferences", Phase.Phase4);

                JALLERIXBackgroundService.RegisterAction(() => Task.Run(() =>
                {
                    var cu = new SystemAnalytics(container, configMan.PreferenceServiceNew, logger);
                    cu.RunInBackground();


                }), "SystemAnalytics", Phase.Phase4);

            }
            catch (Exception e)
            {
                // The conditional call allows a null logger.
                logger?.LogException(e);
            }
        }

        private static void SystemInitializedEventHandler()
        {
            // Reads back the provider stored by InitializeWebServices. If setup failed before
            // storing it, this throws.
            if (Application.Current.Resources["services"] is not IServiceProvider serviceProvider)
            {
                throw new InvalidOperationException("ServiceProvider is null");
            }
            // This runs while _Container is still set, because it is cleared at the end of the
            // handler.
            SyncWebJALLERIXDeviceAccess(_Container, serviceProvider);
            IEventAggregator eventAggregator = _Container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<SystemInitializationStateCompletedEvent>().Unsubscribe(SystemInitializedEventHandler);
            _Container = null;
        }

        private static void SyncWebJALLERIXDeviceAccess(IUnityContainer container, IServiceProvider serviceProvider)
        {
            // The link is made after the HandleFrameworkInitialization task ends, whatever its
            // outcome. The container is captured as a parameter, so clearing the static field does
            // not affect the continuation.
            JALLERIXBackgroundService.GetTask("HandleFrameworkInitialization").ContinueWith((t) =>
            {
                IFittingAPIConnectionHandler jallerixFittingApiConnectionHandler = container.Resolve<IFittingAPIConnectionHandler>();
                IDeviceSession deviceSession = serviceProvider.GetService<IDeviceSession>();
                // Reflection reads a property named FittingSession from the session's runtime
                // type, not from the interface.
                object fittingSession = deviceSession.GetType().GetProperty("FittingSession").GetValue(deviceSession);
                if (jallerixFittingApiConnectionHandler != null)
                {
                    jallerixFittingApiConnectionHandler.SetFittingSession(fittingSession);
                }
            });
        }

        private static void RegisterWebTypesInUnityContainer(IUnityContainer container, IServiceProvider serviceProvider)
        {
            if (container != null)
            {
                // A factory is used, so each Unity resolve of IPatientManager asks the service
                // provider at that moment.
                container.RegisterFactory(typeof(IPatientManager), (c) => serviceProvider.GetRequiredService<IPatientManager>());
            }
        }


        private static void SetupAutoMapper(IUnityContainer container)
        {
            // Mapping profiles are scanned from the two assemblies that hold the product catalog
            // and patient service initializers.
            var mapperConfig = new MapperConfiguration(
                config => config.AddMaps(
                        typeof(ProductCatalogInitializer).Assembly,
                        typeof(PatientServiceInitializer).Assembly));

            var mapper = mapperConfig.CreateMapper();

            if (container != null)
            {
                // One mapper instance is shared by every Unity resolve.
                container.RegisterInstance(typeof(IMapper), mapper);
            }
        }
        private static IConfiguration CreateConfigurations(this IServiceCollection services)
        {
            // Peer:Id is an empty string when no peer id argument was passed.
            var configBuilder = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                    { "Peer:Id", GetPeerIdCommandLineArg() }
            });



            var configuration = configBuilder.Build();
            services.AddSingleton<IConfiguration>(configuration);
            return configuration;
        }
        private static void UpdateConfigurationAfterPreferences(this IServiceProvider provider)
        {
            IConfiguration configuration = provider.GetRequiredService<IConfiguration>();
            // Each key holds a comma-joined folder list. Setting through IConfiguration writes the
            // value into its in-memory source, where later readers of the same configuration see
            // it.
            configuration["Rfu:InstallFolders"] = GetRfuFolders(includeInstall: true);
            configuration["Rfu:DownloadFolders"] = GetRfuFolders(includeDownloaded: true);
        }
        private static string GetPeerIdCommandLineArg()
        {
            string peerIdString = string.Empty;

            // The first argument that contains "peerid" in any letter case is used. For
            // "--PeerId=42", splitting on '=' and space gives "--PeerId" and "42", and the second
            // part is the id.
            string fullPeerIdString = Environment.GetCommandLineArgs().FirstOrDefault(x => x.ToLower().Contains("peerid"));
            if (!(string.IsNullOrEmpty(fullPeerIdString)))
            {
                string[] segments = fullPeerIdString.Split(new char[] { '=', ' ' });
                if (segments.Length > 1)
                {
                    peerIdString = segments[1];
                }
            }
            return peerIdString;
        }
        private static string GetRfuFolders(bool includeInstall = false,
                                            bool includeDownloaded = false)
        {
            // The flags choose which folder kinds are returned, and the callers here set one flag
            // per call.
            List<string> folders = Mapping.ConfigMan.GetRfuFolders(includeInstall, includeDownloaded);

            if (includeInstall)
            {
                _Logger.Log($"RFU Folders Installed: {string.Join(", ", folders)}", Category.Debug);
            }

            if (includeDownloaded)
            {
                _Logger.Log($"RFU Folders Downloaded: {string.Join(", ", folders)}", Category.Debug);
            }
            // An empty list gives an empty string.
            return string.Join(",", folders);
        }

    }
}
