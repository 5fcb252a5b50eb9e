using System;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Pediatrics
{
    /// <summary>
    /// Builds the pediatric measurements' menu entry; the pediatrics module hands it to the menu provider registry.
    /// </summary>
    public interface IPediatricsMenusProvider : IMenuProvider, IDisposable
    {
    }
}
