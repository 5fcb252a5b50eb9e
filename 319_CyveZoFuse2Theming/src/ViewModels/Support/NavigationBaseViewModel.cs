/*
 * Loads navigation items for a parent ID from _SyneNia and shows or hides them by ID.
 * InitializeAsync copies the returned items into NavigationItems and executes each item's navigate
 * command. SetNavigationItemVisibility changes an item's visibility and, once initialized, moves
 * navigation away from a selected item that is hidden. Dispose hands the same collection to
 * DisposeList.
 */
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.UICommon;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Theming.ViewModels.Support;

/// <summary>
/// Provides a base view model for navigation elements that can be shared between different modules.
/// Inherit from this class to group individual navigation items into a single set of elements.
/// </summary>
public class NavigationBaseViewModel : RegionContextBaseViewModel
{
    #region Data members

    private readonly ISyneNia _SyneNia;
    private readonly string _ParentID;
    #endregion

    #region Properties

    private ObservableCollection<NavigationItem> _NavigationItems;
    public ObservableCollection<NavigationItem> NavigationItems 
    {
        get
        {
            return _NavigationItems;
        }
        private set
        {
            SetProperty(ref _NavigationItems, value);
        }
    }
    #endregion

    /// <summary>
    /// With no arguments, the parent ID is null, so initialization leaves NavigationItems unset.
    /// </summary>
    public NavigationBaseViewModel() : this(null, null) { }
    public NavigationBaseViewModel(ISyneNia syneNia, string parentID)
    {
        _SyneNia = syneNia;
        _ParentID = parentID;
    }

    #region Overridden methods

    public override void Initialize()
    {
        base.Initialize();
    }
    public override Task InitializeAsync()
    {
        return InitializeNavigationItems();
    }
    public override void Dispose()
    {
        base.Dispose();
        DisposeList(NavigationItems);
    }
    #endregion

    #region Private functions

    private async Task InitializeNavigationItems()
    {
        if (!string.IsNullOrWhiteSpace(_ParentID))
        {
            var items = _SyneNia?.GetNavigationItems(_ParentID);
            // A null result from GetNavigationItems keeps NavigationItems null, and visibility
            // calls then do nothing.
            NavigationItems = items != null ? new ObservableCollection<NavigationItem>(items) : null;

            if (NavigationItems != null)
            {
                // Items run from last to first, so with three items the commands execute for index
                // 2, then 1, then 0. The first item is navigated last. The one-millisecond delay
                // yields between commands.
                for (int i = NavigationItems.Count - 1; i >= 0; i--)
                {
                    NavigationItem navigationItem = NavigationItems[i];
                    navigationItem?.NavigateCommand?.Execute(null);
                    await Task.Delay(1);
                }
            }
        }
    }
    #endregion

    #region Public functions

    public void SetNavigationItemVisibility(string navigationID, bool isVisible)
    {
        if (NavigationItems != null && !string.IsNullOrWhiteSpace(navigationID))
        {
            for (int i = 0; i < NavigationItems.Count; i++)
            {
                var navigationItem = NavigationItems[i];

                // IDs match ignoring case, and the break below stops after the first match.
                if (navigationItem != null && 
                    !string.IsNullOrWhiteSpace(navigationItem.NavigationID) &&
                    navigationItem.NavigationID.Equals(navigationID, System.StringComparison.OrdinalIgnoreCase))
                {
                    navigationItem.IsVisible = isVisible;
                    //If currently selected page is about to be hidden, navigate to the first remaining visible page
                    if (IsInitialized && !navigationItem.IsVisible && navigationItem.IsSelected)
                    {
                        var itemToSelect = NavigationItems.FirstOrDefault(p => p.IsVisible);
                        if (itemToSelect != null)
                            itemToSelect.NavigateCommand?.Execute(null);
                    }
                    break;
                }
            }
        }
    }
    #endregion
}
