using Prism.Commands;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Menu.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Theme.Interfaces;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace CyveZo.Fuse2.Menu.Views
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : ContentPresenter
    {
        /// <summary>
        /// Without a view model DataContext stays null, so the menu binds no items.
        /// </summary>
        public MenuView() : this(null)
        {
        }

        public MenuView(MenuViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        void Menu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            // Every child item must implement ICyveZoMenuItem, or the Cast throws during ToList.
            var items = (menu?.Items.Cast<ICyveZoMenuItem>())?.ToList();
            // Raise CanExecuteChanged just before the submenu shows so each item's enabled state
            // is current; only DelegateCommandBase commands are raised.
            if (items != null && items.Count > 0)
            { items.ToList().ForEach(x => (x.Command as DelegateCommandBase)?.RaiseCanExecuteChanged()); }
            NavigationItem.FirstClickNavigationID = sender.ToString(); // Save first click navigation set on Main Menu
        }
    }
}
