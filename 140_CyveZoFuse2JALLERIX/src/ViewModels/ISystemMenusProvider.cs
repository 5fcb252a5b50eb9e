using System;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.JALLERIX.ViewModels;

/// <summary>
/// This interface allows the system tray and fitting settings to create identical DropDown Button menus.
/// </summary>
public interface ISystemMenusProvider : IMenuProvider, IDisposable
{
    /// <summary>
    /// Sorts the different language objects in the Supported Languages menu item
    /// </summary>
    public void SortLanguages();

    /// <summary>
    /// Updates the number indicator of what is new.
    /// </summary>
    void UpdateNotificationCount(int nCount);
}
