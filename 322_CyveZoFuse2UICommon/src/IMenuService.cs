/*
 * Menu service contract holding two observable lists, main menu items and hamburger items, with
 * register, unregister and look-up calls and switches for enabled and visible state.
 * GetMenuItemById takes the list to search, so the caller picks which menu a look-up covers. It
 * extends IDisposable and raises StateChanged with a bool and string payload.
 */
using System;
using System.Collections.ObjectModel;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme.Interfaces;

namespace CyveZo.Fuse2.UICommon
{

    public interface IMenuService : IDisposable
    {
        ObservableCollection<ICyveZoMenuItem> MenuItems { get; }
        ObservableCollection<ICyveZoMenuItem> HamburgerMenuItems { get; }
        event EventHandler<EventArgs<bool, string>> StateChanged;
        void RegisterMenu(ICyveZoMenuItem menuItem);
        void CheckMenuItem(ICyveZoMenuItem menuItem);
        void RegisterHamburgerMenu(ICyveZoMenuItem menuItem);
        void UnRegisterMenu(string id);
        ICyveZoMenuItem GetMenuItemById(string id, ObservableCollection<ICyveZoMenuItem> menuItems);

        /// <summary>
        /// Each switch takes an optional id that defaults to null; what a null id selects is left
        /// to the implementation.
        /// </summary>
        void DisableMenu(string menuID = null);

        void EnableMenu(string menuID = null);

        void EnableDisableMenu(string menuID = null);

        void HideMenu(string menuID = null);

        void ShowMenu(string menuID = null);

        void ShowHideMenu(string menuID = null);

        void DisableHamburgerMenu(string menuID = null);

        void EnableHamburgerMenu(string menuID = null);
    }
}
