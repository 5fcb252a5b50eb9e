using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Connection.ViewModels;

/// <summary>
/// View Model definition for the Mute button displayed on the SideBarMute view
/// </summary>
public interface ISideBarMuteViewModel : IDisposable
{
    /// <summary>
    /// The side is supplied through Initialize rather than the constructor, so one type can serve
    /// either ear.
    /// </summary>
    void Initialize(EarSide side);
}
