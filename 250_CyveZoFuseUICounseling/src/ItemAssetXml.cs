namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for item entries: header, text, and whether the parent name is shown.
    /// </summary>
    public class ItemAssetXml : AssetPresenterXml
    {
        /// <summary>
        /// Item element.
        /// </summary>
        public const string ItemElement = "Item";

        /// <summary>
        /// ItemHeader attribute.
        /// </summary>
        public const string ItemHeaderAttribute = "ItemHeader";

        /// <summary>
        /// ItemText attribute.
        /// </summary>
        public const string ItemTextAttribute = "ItemText";

        /// <summary>
        /// ShowParentName attribute.
        /// </summary>
        public const string ShowParentNameAttribute = "ShowParentName";

    }
}
