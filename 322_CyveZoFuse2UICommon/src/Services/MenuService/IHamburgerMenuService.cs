using System.Collections.Generic;

namespace CyveZo.Fuse2.UICommon.Services.MenuService;

/// <summary>
/// Defines operations for managing permanent entries in the hamburger menu.
/// </summary>
internal interface IHamburgerMenuService
{
    /// <summary>
    /// Adds a permanent item for the specified hamburger region.
    /// </summary>
    /// <param name="regionName">The name of the region.</param>
    /// <param name="menuItem">The menu item to add.</param>
    /// <returns>True when the item was added; otherwise false.</returns>
    bool AddPermanentMenuItem(string regionName, CyveZoMenuItem menuItem);

    /// <summary>
    /// Gets all permanent menu items for all regions.
    /// </summary>
    List<CyveZoMenuItem> GetPermanentItems();
}
