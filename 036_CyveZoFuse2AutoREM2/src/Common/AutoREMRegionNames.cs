/*
 * Name of the region that hosts AutoREM navigation content.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class AutoREMRegionNames
    {
        public const string AUTO_REM_NAVIGATION_CONTENT_REGION = "AutoREMNavigationContentRegion";
    }
}
