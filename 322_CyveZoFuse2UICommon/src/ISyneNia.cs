/*
 * Navigation contract that builds, fetches and removes navigation items by id, and enables,
 * disables or resets selection. The three state calls default to "MainScreenNavigation", the same
 * text as NavigationItemIds.MainScreenNavigation, so omitting the id targets that item.
 */
using System.Collections.Generic;
using NavigationItem = CyveZo.Fuse2.Controls.Support.NavigationItem;

namespace CyveZo.Fuse2.UICommon
{

    public interface ISyneNia
    {
        IEnumerable<NavigationItem> GetNavigationItems(string parentId = null);
        NavigationItem GetNavigationItem(string navigationID);

        NavigationItem SetupNavigationItem(string navigationID, System.Action navigateAction, string navigationTarget);
        void RemoveNavigationItem(string navigationID);
        void Initialize();
        void ResetSelection(string navigationID = "MainScreenNavigation");
        void DisableNavigation(string navigationID = "MainScreenNavigation");
        void EnableNavigation(string navigationID = "MainScreenNavigation");
    }
}
