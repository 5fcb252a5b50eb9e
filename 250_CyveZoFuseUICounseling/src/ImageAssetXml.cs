namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for one image asset. Row and column values place the asset in a grid layout.
    /// </summary>
    public class ImageAssetXml : Constants
    {
        /// <summary>
        /// Image File name of the ImageAsset.
        /// </summary>
        public const string ImageNameAttribute = "ImageName";

        /// <summary>
        /// AssetInfo for the Image file.
        /// </summary>
        public const string ImageInfoElement = "ImageInfo";

        public const string RowAttribute = "Row";

        public const string RowSpanAttribute = "RowSpan";

        public const string ColumnAttribute = "Column";

        public const string ColumnSpanAttribute = "ColumnSpan";
    }
}
