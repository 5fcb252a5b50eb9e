/*
 * Keeps a Navigation control's tree of NavigationItems in step with the region's views. Each
 * change to the view collection first takes removed items out wherever they sit in the tree, then
 * places added items either at the top level or under the item whose NavigationID equals their
 * ParentID. Every level stays ordered by Position because each item is inserted before the first
 * sibling with a greater Position. Views that are not NavigationItems are skipped.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Controls.Support;

namespace CyveZo.Fuse2.RegionAdapters;
public class NavigationRegionAdapter : RegionAdapterBase<Navigation>
{
    public NavigationRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
    {
    }

    protected override void Adapt(IRegion region, Navigation regionTarget)
    {
        region.Views.CollectionChanged += (s, e) =>
        {
            // Removal runs before addition, so an event that carries both old and new items, such
            // as a replace, leaves the new item in the tree.
            RemoveOldItems(regionTarget, e.OldItems);
            AddNavigationItems(regionTarget, e.NewItems);
            if (regionTarget != null && regionTarget.NavigationItems != null)
            {
                regionTarget.NavigationItems.OrderBy(x => x.Position);
            }
        };
    }

    protected override IRegion CreateRegion()
    {
        // In an all-active region every added view counts as active, so every item is shown in the
        // menu.
        return new AllActiveRegion();
    }

    private void ResetNavigation(Navigation navigation)
    {
        if (navigation is not null && navigation.IsLoaded)
        {
            navigation.ResetNavigation(null);
        }
    }

    private void RemoveOldItems(Navigation navigation, IList oldNavigationItems)
    {
        if (oldNavigationItems is not null)
        {
            // An item is looked for among the top-level entries first; only if it is not there is
            // every top-level subtree searched.
            foreach (NavigationItem navigationItem in oldNavigationItems.OfType<NavigationItem>())
            {
                if (navigation.NavigationItems.Contains(navigationItem))
                {
                    navigation.NavigationItems.Remove(navigationItem);
                    continue;
                }

                foreach (NavigationItem topNavigationItem in navigation.NavigationItems)
                {
                    RemoveItem(topNavigationItem, navigationItem);
                }
            }
        }
    }

    private void RemoveItem(NavigationItem navigationItem, NavigationItem itemToRemove)
    {
        // The search is depth-first. It stops descending once the level holding the item is found,
        // but the caller still walks the other branches.
        if (navigationItem.SubNavigationItems.Contains(itemToRemove))
        {
            navigationItem.SubNavigationItems.Remove(itemToRemove);
            return;
        }

        foreach (NavigationItem subItem in navigationItem.SubNavigationItems)
        {
            RemoveItem(subItem, itemToRemove);
        }
    }

    private void AddNavigationItems(Navigation regionTarget, IList newNavigationItems)
    {
        if (regionTarget is not null && newNavigationItems is not null && newNavigationItems.Count > 0)
        {
            if (regionTarget.NavigationItems == null)
            {
                regionTarget.NavigationItems = new ObservableCollection<NavigationItem>();
            }

            foreach (object newNavigationItem in newNavigationItems)
            {
                NavigationItem navigationItem = newNavigationItem as NavigationItem;
                AddNavigationItem(regionTarget.NavigationItems, navigationItem);

                // This fires whenever the top level holds exactly one item after an insertion.
                // That includes the first item added, and also a later child placed under that
                // single item.
                if (regionTarget is not null && regionTarget.NavigationItems is not null && regionTarget.NavigationItems.Count == 1)
                {
                    regionTarget.AnimateCarrot(regionTarget.NavigationItems.First(), 500);
                }
            }
        }
    }

    private void AddNavigationItem(ObservableCollection<NavigationItem> navigationItems, NavigationItem navigationItem)
    {
        // A null or empty ParentID puts the item at the top level. Otherwise the item goes under
        // the first matching parent found depth-first, and is not added anywhere if no
        // NavigationID matches.
        if (string.IsNullOrEmpty(navigationItem?.ParentID))
        {
            IncludeNavigationItem(navigationItems, navigationItem);
            return;
        }

        foreach (NavigationItem currentNavigationItem in navigationItems)
        {
            bool result = AddNavigationItem(currentNavigationItem, navigationItem);
            if (result)
            {
                break;
            }
        }
    }

    private bool AddNavigationItem(NavigationItem current, NavigationItem newNavigationItem)
    {
        bool found = false;
        // A null NavigationID never matches, and IDs are compared as strings with Equals.
        if (current.NavigationID?.Equals(newNavigationItem.ParentID) ?? false)
        {
            IncludeNavigationItem(current.SubNavigationItems, newNavigationItem);
            found = true;
        }
        else if (current.SubNavigationItems.Any())
        {
            foreach (NavigationItem subCurrentNavigationItem in current.SubNavigationItems)
            {
                found = AddNavigationItem(subCurrentNavigationItem, newNavigationItem);
                if (found)
                {
                    break;
                }
            }
        }

        return found;
    }

    private void IncludeNavigationItem(ObservableCollection<NavigationItem> navigationItems, NavigationItem navigationItem)
    {
        // Items already present at this level are not added a second time.
        if (navigationItems is not null && navigationItem is not null && !navigationItems.Contains(navigationItem))
        {
            // With sibling positions 1, 3, 5 and a new item at 4, FindIndex returns 2 and the
            // result is 1, 3, 4, 5. With a new item at 6 the index is -1, so it is appended. An
            // item with an equal Position lands after its existing equals.
            int index = navigationItems.ToList().FindIndex(x => x.Position > navigationItem.Position);
            if (index >= 0)
            {
                navigationItems.Insert(index, navigationItem);
            }
            else
            {
                navigationItems.Add(navigationItem);
            }
        }
    }
}
