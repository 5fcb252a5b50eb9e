/*
 * Full-screen layout contract with settable main content and disposal.
 */
using CyveZo.Fuse3.Component.Interfaces;
using System;

namespace CyveZo.Fuse2.Connection;

public interface IDiscoveryScreenLayout : IFullScreenLayout, IDisposable
{
    object MainContent { get; set; }
}
