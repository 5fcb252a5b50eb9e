/*
 * Builds a tree of NavigationItem objects from an XML file and then answers lookups and applies
 * selection, enable and removal changes to that tree. Initialize reads the "DataGlobalPath"
 * application preference, deserializes the file through ConfigurationHelper and fills the root
 * list by recursing through the nested SyneNiaItem elements, giving each item a header from the
 * configuration string service. Until Initialize has run, the root list is null, and every other
 * public method reads that list. Lookups walk the tree depth-first through SubNavigationItems and
 * check a whole level before descending.
 */
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ObjectName = CyveZo.XPlatform.Common.ObjectName;

namespace CyveZo.Fuse2.SyneNia
{

    /// <summary>
    ///   First party componment that should be responsible for building the structure of the Main Screen's Navigation Bar.
    /// </summary>
    public class SyneNia : ISyneNia
    {
        /// <summary>
        /// Looked up inside the folder named by the "DataGlobalPath" preference.
        /// </summary>
        private const string NavigationFilename = @"SyneNia.xml";

        /// <summary>
        ///   List of the Navigation items of the Main Screen.
        /// </summary>
        private List<NavigationItem> _NavigationItems;

        /// <summary>
        /// Supplies both the data folder path and the string service used for item headers.
        /// </summary>
        private IConfigMan _ConfigMan;
        #region Constructor
        #endregion

        public SyneNia(IConfigMan configMan)
        {
            _ConfigMan = configMan;
        }

        #region Methods

        public void Initialize()
        {
            // init the collection
            _NavigationItems = new List<NavigationItem>();

            var path = _ConfigMan.GetApplicationPreference("DataGlobalPath");
            var filename = Path.Combine(path, NavigationFilename);

            var cfg = new ConfigurationHelper();
            NavigationConfiguration navigationItems = cfg.GetSyneNiaConfiguration(filename);

            // ConfigurationHelper logs any read or parse failure and returns null, so the
            // null-conditional leaves the new root list empty instead of throwing.
            this.PopulateNavigationItems(navigationItems?.SyneNiaItems);
        }

        public IEnumerable<NavigationItem> GetNavigationItems(string parentId = null)
        {
            if (string.IsNullOrEmpty(parentId))
            {
                // Returns the live root list itself, so callers see later additions and removals.
                return _NavigationItems;
            }

            // Finds the first level, searched depth-first, holding children whose ParentID
            // matches; all children of one parent share a list, so this yields that parent's
            // direct children.
            return this.FindNavigationItems(_NavigationItems, x => x.ParentID == parentId);
        }

        public NavigationItem GetNavigationItem(string navigationID)
        {
            // The first match wins and a level is checked before its children, so an ID at root
            // level hides the same ID deeper down.
            return this.FindNavigationItem(_NavigationItems, x => x.NavigationID == navigationID);
        }

        public NavigationItem SetupNavigationItem(string navigationID, Action navigateAction, string navigationTarget)
        {
            var item = this.FindNavigationItem(_NavigationItems, x => x.NavigationID == navigationID);
            // An unknown ID changes nothing and returns null.
            if (item != null)
            {
                item.NavigateAction = navigateAction;
                item.Target = navigationTarget;
            }

            return item;
        }

        public void RemoveNavigationItem(string navigationID)
        {
            // Returns the whole sibling collection that contains the match, because Remove must be
            // called on the collection that owns the item.
            var items = this.FindAnyNavigationItems(_NavigationItems, x => x.NavigationID == navigationID);
            if (items != null && items.Any())
            {
                // The sibling list is either a child ObservableCollection or the root List; both
                // are modifiable collections.
                var observableList = ((ICollection<NavigationItem>)items);
                if (observableList.Any())
                {
                    // Only the first item with this ID in that collection is removed.
                    observableList.Remove(items.FirstOrDefault(x => x.NavigationID == navigationID));
                }
            }
        }

        /// <summary>
        /// Clears selection on every descendant: for example, root → A → A1 clears A, recurses on A
        /// to clear A1, and stops at A1 because no item has A1 as its parent.
        /// </summary>
        public void ResetSelection(string navigationID = "MainScreenNavigation")
        {
            var navigationItems = this.GetNavigationItems(navigationID);
            if (navigationItems != null)
            {
                foreach (var item in navigationItems)
                {
                    item.IsSelected = false;
                    this.ResetSelection(item.NavigationID);
                }
            }
        }

        public void DisableNavigation(string navigationID = "MainScreenNavigation")
        {
            this.SetNavigationAccess(false, navigationID);
        }

        public void EnableNavigation(string navigationID = "MainScreenNavigation")
        {
            this.SetNavigationAccess(true, navigationID);
        }

        private void SetNavigationAccess(bool enable, string navigationID = "MainScreenNavigation")
        {
            // Only root-level items are searched, so a nested ID does nothing.
            var mainNavigationItem = _NavigationItems?.FirstOrDefault(a => a.NavigationID.Equals(navigationID));
            if (mainNavigationItem == null)
            {
                return;
            }

            // Only the two levels below the root are changed; a feature-disabled item is skipped
            // together with its children, which keep their current state.
            foreach (var navigationItem in mainNavigationItem.SubNavigationItems.Where(x => !x.IsFeatureDisabled))
            {
                navigationItem.IsEnabled = enable;

                foreach (var subNavigationItem in navigationItem.SubNavigationItems.Where(x => !x.IsFeatureDisabled))
                {
                    subNavigationItem.IsEnabled = enable;
                }
            }
        }

        private NavigationItem FindNavigationItem(IEnumerable<NavigationItem> navigationItems, Func<NavigationItem, bool> predicate)
        {
            var item = navigationItems.FirstOrDefault(predicate);

            // An empty collection returns null without descending.
            if (item == null && navigationItems.Any())
            {
                var count = navigationItems.Count();
                for (var i = 0; i < count; i++)
                {
                    item = this.FindNavigationItem(navigationItems.ElementAt(i).SubNavigationItems, predicate);
                    if (item != null)
                    {
                        break;
                    }
                }
            }
            return item;
        }

        private IEnumerable<NavigationItem> FindNavigationItems(IEnumerable<NavigationItem> navigationItems, Func<NavigationItem, bool> predicate)
        {
            IEnumerable<NavigationItem> items = new List<NavigationItem>();
            // Empty input yields an empty list, which ends the search along that branch.
            if (navigationItems.Any())
            {
                items = navigationItems.Where(predicate);

                if (!items.Any())
                {
                    var count = navigationItems.Count();
                    for (var i = 0; i < count; i++)
                    {
                        items = this.FindNavigationItems(navigationItems.ElementAt(i).SubNavigationItems, predicate);
                        if (items.Any())
                        {
                            break;
                        }
                    }
                }
            }

            return items;
        }

        private IEnumerable<NavigationItem> FindAnyNavigationItems(IEnumerable<NavigationItem> navigationItems, Func<NavigationItem, bool> predicate)
        {
            IEnumerable<NavigationItem> items = new List<NavigationItem>();
            // A match at this level returns the entire collection, not only the matching item.
            if (navigationItems.Any(predicate))
            {
                items = navigationItems;
            }
            else
            {
                var count = navigationItems.Count();
                for (var i = 0; i < count; i++)
                {
                    items = this.FindAnyNavigationItems(navigationItems.ElementAt(i).SubNavigationItems, predicate);
                    if (items.Any())
                    {
                        break;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Populates the parent to the child items.
        /// </summary>
        /// <param name="syneNiaItems">
        /// Cyvezo NavigationItems found in the Navigation.xml file.
        /// </param>
        /// <param name="navigationItem">
        /// Parent navigation item, if this is null we are dealing with the root element only (MainScreenNavigation).
        /// </param>

        private void PopulateNavigationItems(List<SyneNiaItem> syneNiaItems, NavigationItem navigationItem = null)
        {
            if (syneNiaItems != null && syneNiaItems.Any())
            {
                SyneNiaItem ni = null;
                for (var i = 0; i < syneNiaItems.Count; i++)
                {
                    ni = syneNiaItems[i];
                    // A missing isVisible attribute leaves IsVisible null, so the item defaults to
                    // visible.
                    var item = new NavigationItem { NavigationID = ni.ID, Header = this.GetString(ni.StringID), AutomationID = ni.AutomationId, IsVisible = ni?.IsVisible ?? true};
                    if (navigationItem != null)
                    {
                        // Root items get no ParentID here, which is why GetNavigationItems treats
                        // an empty parentId as a request for the root list.
                        item.ParentID = navigationItem.NavigationID;
                        navigationItem.SubNavigationItems.Add(item);
                    }
                    else
                    {
                        _NavigationItems.Add(item);
                    }

                    // Recursion depth follows the nesting of SyneNiaItem elements in the XML.
                    this.PopulateNavigationItems(ni.SyneNiaItems, item);
                }
            }
        }

        private ObjectName GetString(string stringID)
        {
            // A blank stringID gives a placeholder name with id -1 instead of calling the string
            // service.
            return string.IsNullOrWhiteSpace(stringID) ? new ObjectName(-1, "Not set yet") : _ConfigMan.StrServiceManager.GetString(stringID);
        }
    }
        #endregion Methods
}
