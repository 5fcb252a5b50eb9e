/*
 * Bridges the Unity container and the web Microsoft.Extensions.DependencyInjection collection, so
 * that both sides share handler instances. AddRCLImplementations registers implementations in
 * Unity, then adds web singletons whose factories resolve from Unity on first use. Once the web
 * provider is built, InitializeRCLServicesAsync queues patient-data and update-service setup with
 * the background service, hands the web provider to the connection handler and fitting starter,
 * and registers the peer info in Unity.
 */
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.MainNavigation;
using DRANOZA.Steganography.Interfaces;
using DRANOZA.Updates.Services;
using DRANOZA.Updates.Services.Interfaces;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Invokers;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.IStandAloneDataProvider;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;
using Unity;


namespace DRANOZA.Web.RCLImplementations;

public static class WebRCLImplementationsInitializer
{
    public static IServiceCollection AddRCLImplementations(this IServiceCollection services, IUnityContainer container)
    {
        // Unity registrations come first; the web factories only reach the container through the
        // delegate when a service is first requested.
        RegisterJALLERIXTypes(container);
        RegisterWebTypes(services, () => container);
        return services;
    }

    /// <summary>
    /// This method initializes or resolves services post web service creation. It is initialized
    /// here where the Web Service Provider and the JALLERIX Container Provider are both available.
    /// </summary>
    public static Task<IServiceProvider> InitializeRCLServicesAsync(this IServiceProvider serviceProvider, IContainerProvider containerProvider)
    {
        IConfigMan configMan = containerProvider.Resolve<IConfigMan>();
        IEventAggregator eventAggregator = containerProvider.Resolve<IEventAggregator>();
        ISteganographyService steganographyService = containerProvider.Resolve<ISteganographyService>();

        // Both setups are registered with the background service under a name and a phase instead
        // of being run inline.
        JALLERIXBackgroundService.RegisterAction(() => PatientDataInitialization.InitializePatientData(serviceProvider, configMan, steganographyService),
            "InitializePatientData", Phase.Phase2);

        // The update setup is wrapped in Task.Run, so its synchronous work runs on the thread pool
        // when the action is invoked.
        JALLERIXBackgroundService.RegisterAction(() =>
        {
            return Task.Run(() =>
            {
                var fittingHandler = containerProvider.Resolve<IFittingAPIConnectionHandler>();
                var preferenceConfiguration = containerProvider.Resolve<IPreferenceConfiguration>();
                UpdatesServicesInitialization.InitializeUpdatesServices(serviceProvider, fittingHandler, eventAggregator, preferenceConfiguration);
            });
        }, "InitializeUpdatesServices", Phase.Phase3);

        // This must happen before any device connection, because WebConnectionHandler reads its
        // device session from the provider set here.
        InitializeFittingServices(serviceProvider);

        var connectionService = serviceProvider.GetService<IRemoteConnectionService>();
        // Registers the peer info obtained at this point as an instance in Unity.
        containerProvider.GetContainer().RegisterInstance(typeof(PeerInfo), connectionService.GetPeerInfo());

        // All inline work is synchronous, so the result is an already completed task.
        return Task.FromResult<IServiceProvider>(serviceProvider);
    }

    private static void InitializeFittingServices(IServiceProvider serviceProvider)
    {
        // The as casts yield null when another implementation is registered, and in that case the
        // handler is skipped.
        var webConnectionHandler = serviceProvider.GetService<IWebConnectionHandler>() as WebConnectionHandler;
        var fittingStarter = serviceProvider.GetService<IFittingStarter>() as FittingStarter;
        var criticalOperationsHandler = serviceProvider.GetService<ICriticalOperationsHandler>();

        if (webConnectionHandler != null)
        {
            webConnectionHandler.SetWebServiceProvider(serviceProvider);
        }

        if (fittingStarter != null)
        {
            fittingStarter.SetWebServiceProvider(serviceProvider);
        }
    }

    static void RegisterJALLERIXTypes(IUnityContainer container)
    {
        container.RegisterType<ILegacyHandler, LegacyHandler>();
        container.RegisterType<IPreferenceConfiguration, PreferenceConfiguration>();
        container.RegisterType<IDSLv5Handler, DSLv5Handler>();
        container.RegisterSingleton<IFittingStarter, FittingStarter>();
        container.RegisterSingleton<IWebConnectionHandler, WebConnectionHandler>();
        container.RegisterSingleton<ICriticalOperationsHandler, CriticalOperationsHandler>();
        container.RegisterType<IDatabaseMigrationHandler, DatabaseMigrationHandler>();
        container.RegisterType<IDialogHandler, DialogHandler>();

        // Resolving the singleton now runs its constructor, so it is subscribed to connection and
        // auto-fit events from registration on rather than from first use.
        container.Resolve<IWebConnectionHandler>();
    }

    static void RegisterWebTypes(IServiceCollection services, Func<IUnityContainer> container)
    {
        AddWebSingleton<IFittingStarter>(services, container);
        AddWebSingleton<IWebConnectionHandler>(services, container);
        AddWebSingleton<ILegacyHandler>(services, container);
        AddWebSingleton<IWebJALLERIXProcessInvoker>(services, container);
        AddWebSingleton<IPreferenceConfiguration>(services, container);
        AddWebSingleton<IDSLv5Handler>(services, container);
        AddWebSingleton<ICriticalOperationsHandler>(services, container);
        AddWebSingleton<IDatabaseMigrationHandler>(services, container);
        AddWebSingleton<IDialogHandler>(services, container);
        AddWebSingleton<ITestDeviceInvoker>(services, container);
    }

    private static void AddWebSingleton<T>(IServiceCollection services, Func<IUnityContainer> container) where T : class
    {
        T service = null;
        // The factory resolves from Unity once and keeps the instance in the captured local. For
        // types registered with RegisterType in Unity, such as IDialogHandler, the web side
        // therefore keeps one instance while Unity would build a new one on each resolve.
        services.AddSingleton(typeof(T), (s) =>
        {
            service ??= container().Resolve<T>();
            return service;
        });
    }
}
