/*
 * Keeps a tree of navigation entries and finds or selects entries in it by string ID, by
 * NavigationIDs value or by NavigationType. Each lookup is a depth-first search: a node is tested
 * before its Children, and the first match in that order wins. The Select methods run the same
 * search and then set the hit as SelectedChild on its Parent, found again by searching the
 * parent's Children. Type lookups also read IsSelected, so their result depends on earlier
 * selections.
 */
using System.Collections.ObjectModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    public class NavigationObjects : ObservableCollection<NavigationObject>
    {
        public NavigationObject SelectNavigationObject(string ID)
        {
            NavigationObject foundNavigationObject = RecursiveFind(this, ID);

            if (foundNavigationObject != null)
            {
                // Top-level entries have no Parent, so selecting one only returns it and changes
                // no SelectedChild; null comes back when nothing matches.
                if (foundNavigationObject.Parent != null)
                    foundNavigationObject.Parent.SelectedChild = foundNavigationObject.Parent.Children.FindNavigationObject(foundNavigationObject.ID);
            }

            return foundNavigationObject;
        }

        public NavigationObject SelectNavigationObject(NavigationIDs navID)
        {
            NavigationObject foundNavigationObject = RecursiveFind(this, navID);

            if (foundNavigationObject != null)
            {
                if (foundNavigationObject.Parent != null)
                {
                    // Selects two levels: the grandparent's SelectedChild becomes the parent and
                    // the parent's becomes the hit, so the branch holding the entry is also
                    // selected. Ancestors above the grandparent are not changed.
                    if (foundNavigationObject.Parent.Parent != null)
                        foundNavigationObject.Parent.Parent.SelectedChild = foundNavigationObject.Parent;

                    foundNavigationObject.Parent.SelectedChild = foundNavigationObject.Parent.Children.FindNavigationObject(foundNavigationObject.NavigationID);
                }
            }

            return foundNavigationObject;
        }

        public NavigationObject SelectNavigationObject(NavigationType navType)
        {
            NavigationObject foundNavigationObject = RecursiveFind(this, navType);

            if (foundNavigationObject != null)
            {
                if (foundNavigationObject.Parent != null)
                    foundNavigationObject.Parent.SelectedChild = foundNavigationObject.Parent.Children.FindNavigationObject(foundNavigationObject.NavigationType);
            }

            return foundNavigationObject;
        }

        public NavigationObject FindNavigationObject(string ID)
        {
            return RecursiveFind(this, ID);
        }

        /// <summary>
        /// Matches by string equality on ID, in pre-order; an empty collection or no match gives
        /// null.
        /// </summary>
        private NavigationObject RecursiveFind(NavigationObjects navObjs, string ID)
        {
            foreach (NavigationObject navObj in navObjs)
            {
                if (navObj.ID == ID)
                    return navObj;

                NavigationObject found = RecursiveFind(navObj.Children, ID);

                if (found != null)
                    return found;
            }
            return null;
        }

        private NavigationObject RecursiveFind(NavigationObjects navObjs, NavigationIDs navID)
        {
            foreach (NavigationObject navObj in navObjs)
            {
                if (navObj.NavigationID == navID)
                    return navObj;

                NavigationObject found = RecursiveFind(navObj.Children, navID);

                if (found != null)
                    return found;
            }
            return null;
        }

        public NavigationObject FindNavigationObject(NavigationIDs navID)
        {
            return RecursiveFind(this, navID);
        }

        /// <summary>
        /// At each level, if any sibling IsSelected, a sibling of the wanted type is returned only
        /// when it is selected too; otherwise the first sibling of that type wins. A sibling that
        /// doesn't qualify still has its Children searched before the next sibling. Example: A
        /// (type X, unselected, with one type-X child C) and B (type X, selected): selectedCount is
        /// 1, so A is skipped; C is then tested alone at its level, where nothing is selected, so C
        /// is returned before B.
        /// </summary>
        private NavigationObject RecursiveFind(NavigationObjects navObjs, NavigationType navType)
        {
            // check if there is a selected child.
            int selectedCount = 0;

            foreach (NavigationObject navObj in navObjs)
                selectedCount += (navObj.IsSelected) ? 1 : 0;

            // choose the correct content area.
            foreach (NavigationObject navObj in navObjs)
            {
                if (navObj.NavigationType == navType)
                {
                    if (selectedCount > 0)
                    {
                        if (navObj.IsSelected)
                            return navObj;
                    }
                    else
                    {
                        return navObj;
                    }
                }

                NavigationObject found = RecursiveFind(navObj.Children, navType);
                if (found != null)
                    return found;
            }
            return null;
        }

        public NavigationObject FindNavigationObject(NavigationType navType)
        {
            return RecursiveFind(this, navType);
        }
    }
}
