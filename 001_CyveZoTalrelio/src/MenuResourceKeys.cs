/*
 * Names two style resources for menus; each value equals its constant name.
 */
namespace CyveZo.Talrelio
{
    public static class MenuResourceKeys
    {
        public const string MenuNullStyle = "MenuNullStyle";
        public const string MenuItemStyle = "MenuItemStyle";
    }
}
