/*
 * Registers IDomainEventRelay as one shared DomainEventRelay in the Unity container, then logs an
 * info message; Prism runs RegisterTypes before OnInitialized.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.PubSubEvents;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using Unity.Lifetime;

namespace CyveZo.Fuse2.EventHandling;

public class EventHandlingModule : IModule
{
    /// <summary>
    /// Injected logger, used only by OnInitialized.
    /// </summary>
    private readonly ICyveZoLogger _Logger;

    public EventHandlingModule(ICyveZoLogger logger)
    {
        _Logger = logger;
    }
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        try
        {
            // GetContainer exposes the Unity container so a Unity lifetime manager can be passed;
            // ContainerControlledLifetimeManager makes every resolve return the same relay
            // instance.
            containerRegistry.GetContainer().RegisterType<IDomainEventRelay, DomainEventRelay>(new ContainerControlledLifetimeManager());
        }
        catch (Exception ex)
        {
            // Failures are logged through the static CyveZoLogger.Instance rather than _Logger,
            // and swallowed so module loading continues.
            CyveZoLogger.Instance.LogException(ex);
        }
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // Runs once Prism has finished loading this module.
        _Logger.Log("EventHandlingModule loaded successfully", Category.Info);
    }
}
