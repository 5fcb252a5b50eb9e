/*
 * Two region names for the preferences screen, navigation and content, each equal to its field
 * name.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class PreferencesRegionNames
    {
        public const string PreferencesNavigation = nameof(PreferencesNavigation);
        public const string PreferencesContent = nameof(PreferencesContent);
    }
}
