using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// Abstract interface to menu provier
/// </summary>
public interface IMenuProvider
    : IDisposable
{
    /// <summary>
    /// Perforemes to setup menu asynchronously 
    /// </summary>
    /// <returns></returns>
    Task SetupMenus();
}
