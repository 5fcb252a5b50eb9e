/*
 * One view name, with the same text as MainViewNames.ThemingToolView.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class ThemingViewNames
    {
        public const string THEMING_TOOL_VIEW = "ThemingToolView";
    }
}
