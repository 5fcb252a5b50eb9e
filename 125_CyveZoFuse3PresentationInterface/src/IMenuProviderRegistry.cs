using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// represents registry for menu providers
/// </summary>
public interface IMenuProviderRegistry
    : IDisposable
{
    /// <summary>
    /// registers menu provider to complete provider registeratio
    /// </summary>
    /// <typeparam name="T"></typeparam>
    void RegisterProvider<T>() where T : IMenuProvider;
    /// <summary>
    /// asynchronous call to initialize providers
    /// </summary>
    /// <returns></returns>
    Task InitializeProviders();
    /// <summary>
    /// status flag indicating initialization state
    /// </summary>
    bool IsInitialized { get; }
}
