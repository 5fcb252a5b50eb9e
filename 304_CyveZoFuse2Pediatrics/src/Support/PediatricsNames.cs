/*
 * Holds the region name string for the main pediatrics content, its value the same as its field
 * name.
 */
namespace CyveZo.Fuse2.Pediatrics.Support
{
    public class PediatricsNames
    {
        #region RegionNames

        public static readonly string PediatricsMainContent = "PediatricsMainContent";

        #endregion
    }
}
