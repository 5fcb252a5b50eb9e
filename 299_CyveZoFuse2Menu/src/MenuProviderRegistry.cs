/*
 * Collects menu provider types through RegisterProvider, and InitializeProviders hands
 * JALLERIXBackgroundService a named action that resolves each type from the Unity container,
 * awaits its SetupMenus and keeps the instance. The action walks the type list when it runs, so
 * providers must be registered before then. Dispose disposes the kept instances and clears them.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Logging;
using Unity;
using CyveZo.Fuse3.Shared.Common;

namespace Cyvezo.Fuse2.Menu;

/// <summary>
/// Keeps the registered menu providers and sets up their menus in the background.
/// </summary>
/// <seealso cref="System.IDisposable" />
public sealed class MenuProviderRegistry : IMenuProviderRegistry, IDisposable
{
    private readonly IUnityContainer _Container;
    /// <summary>
    /// Types in registration order; a type added twice is resolved and set up once per entry.
    /// </summary>
    private List<Type> _MenuProviders;
    private List<IMenuProvider> _CurrentMenuProviders;

    public bool IsInitialized { get; private set; }

    public MenuProviderRegistry(IUnityContainer container)
    {
        _Container = container;
        _MenuProviders = new List<Type>();
        _CurrentMenuProviders = new List<IMenuProvider>();
    }

    public Task InitializeProviders()
    {
        JALLERIXBackgroundService.RegisterAction(
            () => Task.Run(async () => 
            { 
                foreach (var type in _MenuProviders)
                {
                    var provider = _Container.Resolve(type) as IMenuProvider;
                    if (provider != null)
                    {
                        await provider.SetupMenus().ConfigureAwait(false);
                        _CurrentMenuProviders.Add(provider);
                    }
                }
            }), 
            "InitializeProviders", Phase.Appointment);
        // Set as soon as the action is registered, before the providers have finished SetupMenus.
        IsInitialized = true;
        return Task.CompletedTask;
    }

    public void RegisterProvider<T>() where T : IMenuProvider
    {
        _MenuProviders.Add(typeof(T));
    }

    public void Dispose()
    {
        foreach (var item in _CurrentMenuProviders)
        {
            item.Dispose();
        }
        IsInitialized = false;
        _CurrentMenuProviders.Clear();
    }
}
