/*
 * Picks the data template for a hamburger menu entry from the entry's runtime type.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Windows;
    using System.Windows.Controls;

    public class HamburgerItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MenuItemDataTemplate { get; set; }

        public DataTemplate ToolTipMenuItemDataTemplate { get; set; }

        public DataTemplate ToggleSwitchDataTemplate { get; set; }

        /// <summary>
        /// The toggle-switch and tooltip types are tested before CyveZoMenuItem, so an item
        /// matching several types gets the first match. Anything else, including null, gets a new
        /// empty DataTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CyveZoToggleSwitchMenuItem)
            {
                return ToggleSwitchDataTemplate;
            }
            else if (item is CyveZoToolTipMenuItem)
            {
                return ToolTipMenuItemDataTemplate;
            }
            else if (item is CyveZoMenuItem)
            {
                return MenuItemDataTemplate;
            }

            return new DataTemplate();
        }
    }
}
