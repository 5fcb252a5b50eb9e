/*
 * Holds the XML file name and the element and attribute names that pair a source product ID with a
 * target product ID.
 */
namespace CyveZo.Fuse.DataAccessLayer
{
    static class DeviceUpgrades
    {
        internal const string File = "DeviceUpgrades.xml";
        internal const string UpgradeElement = "DeviceUpgrade";
        internal const string OriginalAttrib = "SourceProductID";
        internal const string UpgradeAttrib = "TargetProductID";
    };
}
