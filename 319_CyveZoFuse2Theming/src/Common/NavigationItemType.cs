namespace CyveZo.Fuse2.Theming.Common
{
    /// <summary>
    /// The theming tool's navigation items (their names are the navigation IDs of ThemingNavigationNames).
    /// </summary>
    public enum NavigationItemType
    {
        Font,
        FontSelection,
        FontSize,
        Color,
        ColorSelection,
        Style,
        CornerRadius,
        Image,
        ImageIcon,
        ImageInstall,
        ImageBrand
    }
}
