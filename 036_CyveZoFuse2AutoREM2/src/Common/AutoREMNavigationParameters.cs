/*
 * Parameter keys for passing page name, index and type during navigation.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class AutoREMNavigationParameters
    {
        public const string PAGE_NAME = "PageName";
        public const string PAGE_INDEX = "PageIndex";
        public const string PAGE_TYPE = "PageType";
    }
}
