using System.Linq;
using CyveZo.Fuse2.Menu;
using CyveZo.Fuse2.UICommon;
using Prism.Events;
using Xunit;

namespace JALLERIX.Tests
{
    public class MenuServiceTests
    {
        [Fact]
        public void MenusFindTheirParentsInSortOrderAndTheHamburgerGetsItsSections()
        {
            var menus = new MenuService(null, new EventAggregator(), null);

            // A child registered before its parent waits, and joins it when the parent comes.
            menus.RegisterMenu(new CyveZoMenuItem { ID = "Late", ParentID = "Patient", SortIndex = 2 });
            menus.RegisterMenu(new CyveZoMenuItem { ID = "Patient" });
            menus.RegisterMenu(new CyveZoMenuItem { ID = "Early", ParentID = "Patient", SortIndex = 1 });
            var patient = menus.GetMenuItemById("Patient", menus.MenuItems);
            Assert.Equal(new[] { "Early", "Late" }, patient.Children.Select(c => c.ID));
            Assert.Same(patient, menus.GetMenuItemById("Late", menus.MenuItems).Parent);

            menus.UnRegisterMenu("Early");
            Assert.Null(menus.GetMenuItemById("Early", menus.MenuItems));

            // An item of the help range brings the help header in front of it, among the fixed sections.
            menus.RegisterHamburgerMenu(new CyveZoMenuItem { ID = "About", SortIndex = 410 });
            Assert.Equal(new[] { "ClientLocation", "InstrumentsLocation", "FittingLocation", "HelpsLocation", "About", "OtherLocation" },
                menus.HamburgerMenuItems.Select(c => c.ID));
        }

        [Fact]
        public void AGrandchildRegisteredBeforeItsParentsJoinsThemWhenTheTopComes()
        {
            var menus = new MenuService(null, new EventAggregator(), null);

            menus.RegisterMenu(new CyveZoMenuItem { ID = "Recent", ParentID = "Open" });
            menus.RegisterMenu(new CyveZoMenuItem { ID = "Open", ParentID = "File" });
            menus.RegisterMenu(new CyveZoMenuItem { ID = "File" });

            var open = menus.GetMenuItemById("Open", menus.MenuItems);
            Assert.Equal(new[] { "Recent" }, open.Children.Select(c => c.ID));
            Assert.Same(open, open.Children[0].Parent);
        }
    }
}
