/*
 * Builds a top-level navigation menu from the asset children of a parent presenter and exposes it
 * as bindable properties: the items, the label of the current item and whether the menu shows. The
 * constructor fills MenuItems through BuildMenuItemsList, which calls CreateMenuItem for each
 * child and nests a second level when ShouldBuildSubMenu agrees. CreateMenuItem also records the
 * item whose source is the selected asset as CurrentMenuItem. Clicking a leaf item updates the
 * label, asks the counseling manager to select the matching presenter and raises
 * MenuItemClickedEvent. Dispose unhooks the config path listener and drops the held references.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.Counseling;
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyveZo.Talrelio
{  
    public class TopLevelNavigation : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        public event EventHandler<CounselingMenuEventArgs> MenuItemClickedEvent;

        private static class PropertyNames
        {
            public const string LevelOneButtonText = "LevelOneButtonText";
            public const string MenuItems = "MenuItems";
            public const string MenuVisible = "MenuVisible";
            public const string Name = "Name";
        }

        private CounselingManager _CounselingManager;
        private AssetPresenter _ParentAsset;
        private ObjectName _LevelOneButtonText;
        private ObservableList<MenuItem> _MenuItems;
        private Visibility _MenuVisible;

        public TopLevelNavigation()
        {
            // This constructor only hides the menu; MenuItems stays null and no config event is
            // subscribed.
            MenuVisible = Visibility.Collapsed;
        }
        public TopLevelNavigation(CounselingManager manager, AssetPresenter parentAsset, AssetPresenter selectedAsset)
        {
            // Refreshes the label whenever configured paths change; Dispose removes this handler,
            // since the singleton's event would otherwise keep this instance reachable.
            ConfigMan.Instance.PathsChanged += Instance_PathsChanged;

            _CounselingManager = manager;
            _ParentAsset = parentAsset;
            // Must run after _ParentAsset is assigned, because the build reads the parent's
            // children.
            BuildMenuItemsList(selectedAsset);
        }

        public ObjectName LevelOneButtonText
        {
            get { return _LevelOneButtonText; }
            set { _LevelOneButtonText = value; NotifyChange(PropertyNames.LevelOneButtonText); }
        }

        public ObservableList<MenuItem> MenuItems
        {
            get { return _MenuItems; }
            set { _MenuItems = value; NotifyChange(PropertyNames.MenuItems); }
        }

        public Visibility MenuVisible
        {
            get { return _MenuVisible; }
            set { _MenuVisible = value; NotifyChange(PropertyNames.MenuVisible); }
        }
        public MenuItem CurrentMenuItem
        {
            get; private set; 
        }

        private void BuildMenuItemsList(AssetPresenter selectedAsset)
        {
            // A new list is assigned rather than the old one cleared, so the setter raises a
            // MenuItems change notification.
            MenuItems = new ObservableList<MenuItem> ();

            // Need a parent node with at least one child in order to build the menu. 
            if (_ParentAsset != null && _ParentAsset.Children != null && _ParentAsset.Children.Count > 0)
            {
                foreach (NavigationObject navigationObj in _ParentAsset.Children)
                {
                    // Top-level children that are not AssetPresenter are skipped, while sub-items
                    // below accept any NavigationObject.
                    AssetPresenter assetPresenter = navigationObj as AssetPresenter;

                    if (assetPresenter != null)
                    {
                        MenuItem menuItem = CreateMenuItem(assetPresenter, selectedAsset);

                        // if current asset pres has sub navigation add it to the menu items collection for the history menu control 
                        if (ShouldBuildSubMenu(assetPresenter))
                        {
                            foreach (NavigationObject parent in assetPresenter.Children)
                            {
                                MenuItem subMenuItem = CreateMenuItem(parent, selectedAsset);
                               
                                menuItem.Items.Add(subMenuItem);
                            }
                        }

                        MenuItems.Add(menuItem);
                    }
                }
            }

            // Runs after the loop so the label reflects whichever item CreateMenuItem matched to
            // the selected asset.
            SetSelectedMenuItemText();

            // Counts only top-level items: a parent with one asset child hides the menu, and two
            // children show it.
            if (MenuItems.Count<=1)
            {
                MenuVisible = Visibility.Collapsed;
            }
            else
            {
                MenuVisible = Visibility.Visible;
            }
        }

        private MenuItem CreateMenuItem(NavigationObject ap, AssetPresenter selectedAsset)
        {
            MenuItem menuItem = new MenuItem();
            // The ID stored as Name is what MenuItemClicked later passes to
            // MainNavigation.SelectPresenter.
            menuItem.Name = ap.ID;

            Binding textBinding = new Binding();
            textBinding.Source = ap;
            // The header is bound to the source's Name, so renames appear in the menu;
            // SetSelectedMenuItemText later casts this header to ObjectName.
            textBinding.Path = new System.Windows.PropertyPath(PropertyNames.Name);
            textBinding.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(menuItem, MenuItem.HeaderProperty, textBinding);

            menuItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            menuItem.VerticalContentAlignment = VerticalAlignment.Center;
            menuItem.Click += menuItem_Click;

            // Reference comparison; when no child matches, CurrentMenuItem keeps whatever value it
            // already held.
            if (ap == selectedAsset)
            {
                CurrentMenuItem = menuItem;
            }
            return menuItem;
        }

        public void SetSelectedMenuItemText()
        {
            if (CurrentMenuItem != null)
            {
                LevelOneButtonText = (ObjectName)CurrentMenuItem.Header;
            }
            else
            {
                LevelOneButtonText = new ObjectName();
            }
        }

        private bool ShouldBuildSubMenu(AssetPresenter ap)
        {
            // If more than one child and any child is a navigation, 
            // then build the sub menu items.
            bool result = false;
            // Example: two children with one typed "NAV" build a sub menu, but a single "NAV"
            // child does not, because the count must exceed one.
            if (ap != null && ap.Children != null && ap.Children.Count > 1)
            {
                foreach (NavigationObject child in ap.Children)
                {
                    if (child.Type == "NAV")
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        private void Instance_PathsChanged(object sender, EventArgs e)
        {
            SetSelectedMenuItemText();
        }

        void menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Click is a routed event that bubbles from a sub-item to its parent item, so
            // comparing with OriginalSource handles each click only on the item actually pressed.
            if (item != null && item == e.OriginalSource)
            {
                CurrentMenuItem = item;
                SetSelectedMenuItemText();
                MenuItemClicked(item);
            }
        }

        private void MenuItemClicked(MenuItem item)
        {
            // Items with sub-items only open their submenu; navigation happens for leaves alone.
            if (item.Items.Count == 0)
            {
                    AssetPresenter ap = _CounselingManager.MainNavigation.SelectPresenter(item.Name);
                    // When no presenter matches the name, nothing is selected and no event is
                    // raised, although the label has already changed.
                    if (ap != null)
                    {
                        _CounselingManager.SelectPresenter(ap);
                        MenuItemClickedEvent?.Invoke(this, new CounselingMenuEventArgs(ap));                           
                    }
            }
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        #region IDisposable Members

        public void Dispose()
        {
            // Unhooks the singleton event subscribed in the constructor; the click handlers on the
            // menu items are left attached.
            ConfigMan.Instance.PathsChanged -= Instance_PathsChanged;
            _ParentAsset = null;
            _MenuItems = null;
            _CounselingManager = null;
        }
        #endregion IDisposable Members
    }
}
