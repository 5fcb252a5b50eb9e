/*
 * Holds two ordered menu trees, MenuItems and HamburgerMenuItems, built from registered items that
 * point to a parent by ParentID. AddMenuItem places an item at the root or under the matching
 * parent, found depth-first. When that parent is not yet present, the item waits in a shared
 * pending list, and later registrations pull waiting children in. IncludeMenuItem keeps every list
 * ordered by SortIndex. Hamburger registrations also add placeholder location items, changes to
 * hamburger items are republished through the event aggregator, and the access and visibility
 * helpers set or flip top-level items and raise StateChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Log = CyveZo.Fuse3.Logging.CyveZoLogger;

namespace CyveZo.Fuse2.Menu;

public sealed class MenuService : IMenuService, IDisposable
{

    private readonly IEventAggregator _EventAggregator;
    /// <summary>
    /// Items whose ParentID has matched nothing yet; shared by both trees, so a waiting item is
    /// pulled in by any later item whose ID matches, whichever tree that item goes to.
    /// </summary>
    private readonly List<ICyveZoMenuItem> _PendingMenuItems;
    private readonly IStringServiceManager _StringService;
    private readonly ICyveZoLogger _Logger;
    /// <summary>
    /// Keys passed to the string service to get the titles of the placeholder location items.
    /// </summary>
    internal static class StringIDs
    {
        public const string Client = "3243";
        public const string Instruments = "3628";
        public const string Fitting = "2960";
        public const string Help = "2976";
        public const string Notifications = "9762";
        public const string Other = "1561";
    }

    /// <inheritdoc />
    public event EventHandler<EventArgs<bool, string?>>? StateChanged;

    /// <inheritdoc />
    public ObservableCollection<ICyveZoMenuItem> MenuItems { get; } = new();

    /// <inheritdoc />
    public ObservableCollection<ICyveZoMenuItem> HamburgerMenuItems { get; } = new();

    public MenuService(IStringServiceManager stringService, IEventAggregator eventAggregator, ICyveZoLogger logger)
    {
        _EventAggregator = eventAggregator;
        _StringService = stringService;
        _Logger = logger;
        _PendingMenuItems = new List<ICyveZoMenuItem>();
        // Only hamburger items are watched; property changes on items in MenuItems are not
        // republished.
        HamburgerMenuItems.CollectionChanged += HamburgerMenuItems_CollectionChanged;
    }

    private void HamburgerMenuItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            // The cast throws if an item that is not a CyveZoMenuItem is added to
            // HamburgerMenuItems.
            foreach (CyveZoMenuItem addedItem in e.NewItems)
            {
                addedItem.PropertyChanged += OnCyveZoMenuItemPropertyChanged;
            }
        }
        // Items removed or replaced by a normal collection change lose the handler here.
        if (e.OldItems != null)
        {
            foreach (CyveZoMenuItem removedItem in e.OldItems)
            {
                removedItem.PropertyChanged -= OnCyveZoMenuItemPropertyChanged;
            }
        }
        // Any add or remove is also published, with an empty property name, so subscribers learn
        // of structural changes and not only property edits.
        OnCyveZoMenuItemPropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>
    /// Republishes only the property name through CyveZoMenuItemChangedEvent; the sender is
    /// dropped, so subscribers cannot tell which item changed.
    /// </summary>
    [SuppressMessage("Performance in Release Code", "CA1031:Do not catch general exception types", Justification = "this is a standard call")]
    private void OnCyveZoMenuItemPropertyChanged(object? sender, PropertyChangedEventArgs e) => _EventAggregator.GetEvent<CyveZoMenuItemChangedEvent>()?.Publish(e.PropertyName);


    /// <inheritdoc />
    public void RegisterMenu(ICyveZoMenuItem menuItem)
    {
        // An item that is not a CyveZoMenuItem becomes null here, and a null item is ignored by
        // AddMenuItem.
        AddMenuItem(MenuItems, menuItem as CyveZoMenuItem);
    }

    /// <inheritdoc />
    public void RegisterHamburgerMenu(ICyveZoMenuItem menuItem)
    {
        _Logger?.Log("MenuService.RegisterHamburgerMenu: " + menuItem.Title?.StringValue, CyveZo.XPlatform.Logging.Interfaces.Category.Debug);
        AddMenuItem(HamburgerMenuItems, menuItem as CyveZoMenuItem);
        // Runs after every hamburger registration so the placeholders follow the items registered
        // so far.
        AddHamburgerItemLocations();
    }

    private void AddHamburgerItemLocations()
    {
        // A Help placeholder at 400 is added only when no item sits at exactly 400 and at least
        // one sits in 401 to 499; e.g. a single item at 450 yields a placeholder at 400 that sorts
        // just before it.
        if (!HamburgerMenuItems.OfType<CyveZoMenuItem>().Any(x => x.SortIndex == 400))
        {
            // Help menu item with low prio
            if (HamburgerMenuItems.OfType<CyveZoMenuItem>().Any(x => x.SortIndex > 400 && x.SortIndex <= 499))
            {
                CyveZoMenuItem helpLocation = new()
                {
                    IsLocation = true,
                    ID = "HelpsLocation",
                    SortIndex = 400,
                    Title = _StringService?.GetString(StringIDs.Help)
                };
                AddMenuItem(HamburgerMenuItems, helpLocation);
                _Logger?.Log("MenuService.AddHamburgerItemLocations (Help menu)", CyveZo.XPlatform.Logging.Interfaces.Category.Debug);
            }
        }

        // Same rule for the Notifications placeholder at 500, triggered by items in 501 to 599.
        if (!HamburgerMenuItems.OfType<CyveZoMenuItem>().Any(x => x.SortIndex == 500))
        {
            // Notification with low priority
            if (HamburgerMenuItems.OfType<CyveZoMenuItem>().Any(x => x.SortIndex > 500 && x.SortIndex <= 599))
            {
                CyveZoMenuItem notificationLocation = new()
                {
                    IsLocation = true,
                    ID = "NotificationsLocation",
                    SortIndex = 500,
                    Title = _StringService?.GetString(StringIDs.Notifications)
                };
                AddMenuItem(HamburgerMenuItems, notificationLocation);
                _Logger?.Log("MenuService.AddHamburgerItemLocations (Notification menu)", CyveZo.XPlatform.Logging.Interfaces.Category.Debug);

            }
        }

        // An item at 100 marks the fixed placeholders as already added, so the four below are
        // created on the first call only, unless another item already took 100.
        if (HamburgerMenuItems.OfType<CyveZoMenuItem>().Any(x => x.SortIndex == 100))
        {
            return;
        }
        _Logger?.Log("MenuService.AddHamburgerItemLocations", CyveZo.XPlatform.Logging.Interfaces.Category.Debug);
        CyveZoMenuItem clientLocation = new()
        {
            IsLocation = true,
            ID = "ClientLocation",
            SortIndex = 100,
            Title = _StringService?.GetString(StringIDs.Client)
        };

        CyveZoMenuItem instrumentsLocation = new()
        {
            IsLocation = true,
            ID = "InstrumentsLocation",
            SortIndex = 200,
            Title = _StringService?.GetString(StringIDs.Instruments)
        };

        CyveZoMenuItem fittingLocation = new()
        {
            IsLocation = true,
            ID = "FittingLocation",
            SortIndex = 300,
            Title = _StringService?.GetString(StringIDs.Fitting)
        };


        CyveZoMenuItem otherLocation = new()
        {
            IsLocation = true,
            ID = "OtherLocation",
            SortIndex = 600,
            Title = _StringService?.GetString(StringIDs.Other)
        };

        // Each insert goes through IncludeMenuItem, so placement follows SortIndex (100, 200, 300,
        // 600) rather than call order, and each insert raises CollectionChanged.
        AddMenuItem(HamburgerMenuItems, clientLocation);
        AddMenuItem(HamburgerMenuItems, instrumentsLocation);
        AddMenuItem(HamburgerMenuItems, fittingLocation);
        AddMenuItem(HamburgerMenuItems, otherLocation);
    }

    /// <inheritdoc />
    public void UnRegisterMenu(string id)
    {
        // Null, empty or whitespace IDs throw; an unknown ID only returns.
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentNullException();
        }
        // Searches the whole MenuItems tree depth-first, not only the top level.
        ICyveZoMenuItem menuItemToUnregister = GetMenuItemById(id, MenuItems);

        if (menuItemToUnregister == null)
        {
            return;
        }

        // Removal happens only through the parent's Children, so a top-level item, or one whose
        // parent cannot be found, stays in place.
        ICyveZoMenuItem parentMenuItem = GetMenuItemById(menuItemToUnregister.ParentID, MenuItems);

        if (parentMenuItem != null && parentMenuItem.Children.Count > 0)
        {
            parentMenuItem.Children.Remove(menuItemToUnregister);
        }
    }

    /// <inheritdoc />
    public void CheckMenuItem(ICyveZoMenuItem menuItem)
    {
        // Works like a radio group: among the siblings of menuItem, each checkable one is checked
        // only if its ID equals menuItem's ID. Nothing happens when menuItem or its Parent is
        // null; ToList is needed because ForEach is a List method.
        menuItem
        ?.Parent
        ?.Children
        ?.OfType<CyveZoMenuItem>()
        .ToList()
        .ForEach(x =>
        {
            if (x.IsCheckable)
            {
                x.IsChecked = menuItem.ID.Equals(x.ID, StringComparison.Ordinal);
            }
        });
    }

    /// <inheritdoc />
    public void DisableMenu(string menuID = null)
    {
        SetMenuAccess(false, menuID);
    }

    /// <inheritdoc />
    public void EnableMenu(string menuID = null)
    {
        SetMenuAccess(true, menuID);
    }

    /// <inheritdoc />
    public void EnableDisableMenu(string menuID = null)
    {
        // A null state flips each targeted item's IsEnabled instead of setting it.
        SetMenuAccess(null, menuID);
    }

    /// <inheritdoc />
    public void HideMenu(string menuID = null)
    {
        SetMenuVisibility(false, menuID);
    }

    /// <inheritdoc />
    public void ShowMenu(string menuID = null)
    {
        SetMenuVisibility(true, menuID);
    }

    /// <inheritdoc />
    public void ShowHideMenu(string menuID = null)
    {
        SetMenuVisibility(null, menuID);
    }

    /// <inheritdoc />
    public void DisableHamburgerMenu(string menuID = null)
    {
        SetHamburgerMenuAccess(false, menuID);
    }

    /// <inheritdoc />
    public void EnableHamburgerMenu(string menuID = null)
    {
        SetHamburgerMenuAccess(true, menuID);
    }

    /// <summary>
    /// Sets the menu access.
    /// </summary>
    /// <param name="isEnabled">The is enabled.</param>
    /// <param name="menuID">The menu ID.</param>
    private void SetMenuAccess(bool? isEnabled, string menuID = null)
    {
        // Stays false when the ID matches nothing or MenuItems is empty, and StateChanged still
        // fires with that value.
        bool currentState = false;

        if (menuID != null)
        {
            // Only top-level entries of MenuItems are matched; children are not searched.
            ICyveZoMenuItem menuToEnableDisable = MenuItems.FirstOrDefault(a => a.ID.Equals(menuID, StringComparison.Ordinal));

            if (menuToEnableDisable != null)
            {
                CyveZoMenuItem cyveZoMenuItem = (CyveZoMenuItem)menuToEnableDisable;
                // A null isEnabled toggles: an enabled item becomes disabled and the reverse.
                cyveZoMenuItem.IsEnabled = !isEnabled.HasValue ? !cyveZoMenuItem.IsEnabled : isEnabled.Value;
                currentState = cyveZoMenuItem.IsEnabled;
            }
        }
        else
        {
            foreach (CyveZoMenuItem menuItem in MenuItems)
            {
                menuItem.IsEnabled = isEnabled.HasValue ? isEnabled.Value : !menuItem.IsEnabled;
                // With no ID every top-level item is set or flipped, and the reported state is the
                // last item's; when toggling items of mixed state, earlier items may end
                // differently.
                currentState = menuItem.IsEnabled;
            }
        }
        // Raised once per call with the resulting state and the ID passed in, which is null when
        // all items were targeted.
        StateChanged?.Invoke(this, new EventArgs<bool, string>(currentState, menuID));
    }


    /// <summary>
    /// Sets the menu visibility.
    /// </summary>
    /// <param name="isVisible">The is visible.</param>
    /// <param name="menuID">The menu ID.</param>
    private void SetMenuVisibility(bool? isVisible, string? menuID = null)
    {
        // Same pattern as SetMenuAccess applied to IsVisible: null flips, only top-level items
        // match, and the last handled item's state is reported.
        bool currentState = false;

        if (menuID != null)
        {
            var menuToShowHide = MenuItems.FirstOrDefault(a => a.ID.Equals(menuID, StringComparison.Ordinal));

            if (menuToShowHide != null)
            {
                var cyveZoMenuItem = (CyveZoMenuItem)menuToShowHide;
                cyveZoMenuItem.IsVisible = !isVisible.HasValue ? !cyveZoMenuItem.IsVisible : isVisible.Value;
                currentState = cyveZoMenuItem.IsVisible;
            }
        }
        else
        {
            foreach (var menuItem in MenuItems.Cast<CyveZoMenuItem>())
            {
                menuItem.IsVisible = isVisible.HasValue ? isVisible.Value : !menuItem.IsVisible;
                currentState = menuItem.IsVisible;
            }
        }
        StateChanged?.Invoke(this, new EventArgs<bool, string>(currentState, menuID));
    }

    /// <summary>
    /// Sets the hamburger menu access.
    /// </summary>
    /// <param name="enable">The enable.</param>
    /// <param name="menuID">The menu ID.</param>
    private void SetHamburgerMenuAccess(bool enable, string menuID = null)
    {
        // Unlike the other two helpers, this one cannot toggle and raises no StateChanged; it also
        // matches only top-level hamburger items.
        if (menuID != null)
        {
            var menuToEnableDisable = HamburgerMenuItems.FirstOrDefault(a => a.ID.Equals(menuID, StringComparison.Ordinal));
            if (menuToEnableDisable != null)
            {
                ((CyveZoMenuItem)menuToEnableDisable).IsEnabled = enable;
            }
        }
        else
        {
            foreach (var menuItem in HamburgerMenuItems.Cast<CyveZoMenuItem>())
            {
                menuItem.IsEnabled = enable;
            }
        }
    }

    private void AddMenuItem(ObservableCollection<ICyveZoMenuItem> menuItems, ICyveZoMenuItem menuItem)
    {
        // Items without a ParentID go straight into the given list, and such a root item then
        // adopts any waiting children whose ParentID equals its ID.
        if (string.IsNullOrEmpty(menuItem?.ParentID))
        {
            IncludeMenuItem(menuItems, menuItem);
            AddPendingChildrenOfMenuItemIfAny(menuItem);
            return;
        }

        bool itemAddedToList = false;

        // Tries each top-level item as the root of a depth-first search and stops at the first
        // subtree that takes the item.
        foreach (var item in menuItems)
        {
            itemAddedToList = AddMenuItem(item, menuItem);

            if (itemAddedToList)
            {
                break;
            }
        }

        if (!itemAddedToList)
        {
            // Waits here until its parent arrives; e.g. registering child C with ParentID "A"
            // before A leaves C here, and registering A later moves C under A.
            _PendingMenuItems.Add(menuItem);
        }
    }

    private bool AddMenuItem(ICyveZoMenuItem current, ICyveZoMenuItem newMenuItem)
    {
        bool itemAddedToParent = false;

        // Called at every step of the search, so waiting children attach to the new item even if
        // no parent is found and it waits itself; later calls find none left.
        AddPendingChildrenOfMenuItemIfAny(newMenuItem);

        // The parent match uses ordinal string equality, and an item with a null ID never matches.
        if (current.ID?.Equals(newMenuItem.ParentID) == true)
        {
            newMenuItem.Parent = current;

            IncludeMenuItem(current.Children, newMenuItem);
            itemAddedToParent = true;
        }
        else if (current.Children.Any())
        {
            foreach (var item in current.Children)
            {
                itemAddedToParent = AddMenuItem(item, newMenuItem);

                if (itemAddedToParent)
                {
                    break;
                }
            }
        }

        return itemAddedToParent;
    }


    /// <summary>
    /// Moves pending children of the menu item into its children, if there are any.
    /// This can be passed only CyveZoMenuItem.
    /// </summary>
    /// <param name="newMenuItem">The menu item.</param>
    private void AddPendingChildrenOfMenuItemIfAny(ICyveZoMenuItem newMenuItem)
    {
        // The matches are copied first because _PendingMenuItems is changed inside the loop, which
        // would break a live Where enumeration.
        var pendingChildern = new List<ICyveZoMenuItem>(_PendingMenuItems.Where(x => x.ParentID.Equals(newMenuItem.ID, StringComparison.Ordinal)));

        if (pendingChildern.Any())
        {
            foreach (var item in pendingChildern.Cast<CyveZoMenuItem>())
            {
                item.Parent = newMenuItem;
                IncludeMenuItem(newMenuItem.Children, item);
                _PendingMenuItems.Remove(item);
                // The recursion pulls in deeper generations: with C waiting for B and B waiting
                // for A, registering A moves B under A, then C under B.
                AddPendingChildrenOfMenuItemIfAny(item);
            }
        }
    }

    /// <summary>
    /// Includes the menu item.
    /// This is an generic method for adding menu items in sort order. This method is called in several places.
    /// </summary>
    /// <param name="menuItems">The menu items.</param>
    /// <param name="menuItem">The menu item.</param>
    private void IncludeMenuItem(ObservableCollection<ICyveZoMenuItem> menuItems, ICyveZoMenuItem menuItem)
    {
        // An item whose ID already occurs in the target list is ignored, so duplicate IDs are kept
        // out of each list but not out of the tree as a whole.
        if (menuItems != null && menuItem != null && menuItems.All(x => x.ID != menuItem.ID))
        {
            // The item goes after the last item with a smaller SortIndex: with sort indexes [100,
            // 200, 600], a 300 gets index 1 and lands at position 2, a 50 gets -1 and goes first,
            // and a second 200 lands after 100, before the existing 200.
            if (!menuItems.Any())
            {
                menuItems.Add(menuItem);
            }
            else
            {
                // find last index where the item should be inserted.
                int index = menuItems.OfType<CyveZoMenuItem>().ToList().FindLastIndex(x => x.SortIndex < menuItem.SortIndex);
                // Only CyveZoMenuItem entries are counted here, so index positions match the
                // collection only when every entry is that type.
                if (index >= 0 && index + 1 <= menuItems.Count)
                {
                    // insert after a valid index.
                    menuItems.Insert(index + 1, menuItem);
                }
                else if (index < 0)
                {
                    // insert at the beginning of list.
                    menuItems.Insert(0, menuItem);
                }
                else
                {
                    // add otherwise
                    menuItems.Add(menuItem);
                }
            }
        }
    }

    /// <inheritdoc />
    public ICyveZoMenuItem GetMenuItemById(string id, ObservableCollection<ICyveZoMenuItem> menuItems)
    {
        // Depth-first and pre-order: a parent is checked before its children, and the first match
        // wins.
        ICyveZoMenuItem? menuItem = null;
        if (menuItems != null)
        {
            foreach (ICyveZoMenuItem item in menuItems)
            {
                // Items with a blank ID are never returned, but their children are still searched.
                if (!string.IsNullOrWhiteSpace(item.ID) && item.ID.Equals(id, StringComparison.Ordinal))
                {
                    return item;
                }

                if (item.Children != null && item.Children.Any())
                {
                    menuItem = GetMenuItemById(id, item.Children);

                    if (menuItem != null)
                    {
                        break;
                    }
                }
            }
        }
        return menuItem;
    }

    #region IDisposable Implementation
    /// <summary>
    /// Releases the menu items.
    /// </summary>
    public void Dispose()
    {
        // Both trees are emptied; handlers are removed explicitly because clearing a collection
        // raises a reset that carries no OldItems.
        DisposeMenuItems(MenuItems);
        DisposeMenuItems(HamburgerMenuItems);
    }
    #endregion

    public void DisposeMenuItems(ObservableCollection<ICyveZoMenuItem> menuItems)
    {
        if (menuItems != null)
        {
            foreach (var item in menuItems)
            {
                if (item != null)
                {
                    // Only handlers this service added are removed; for items it never subscribed
                    // to, the removal does nothing.
                    if (item is INotifyPropertyChanged propertyChangedMenuItem)
                    {
                        propertyChangedMenuItem.PropertyChanged -= OnCyveZoMenuItemPropertyChanged;
                    }
                    // Children are handled before the parent's command, and their collections are
                    // cleared too.
                    DisposeMenuItems(item.Children);
                    // If command is a wrapper, dispose its nested disposable command as well.
                    if (item.Command is AutoCanExecuteCommandWrapper commandWrapper)
                    {
                        commandWrapper.Dispose();
                    }
                }
            }
            // Clearing after the loop keeps the enumeration valid; clearing HamburgerMenuItems
            // also publishes one more CyveZoMenuItemChangedEvent through the CollectionChanged
            // handler.
            menuItems.Clear();
        }
    }
}
