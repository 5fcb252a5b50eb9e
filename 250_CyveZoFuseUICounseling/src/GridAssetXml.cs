namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Names for a grid asset: whether a row or a column is added, and its size.
    /// </summary>
    public class GridAssetXml : Constants
    {
        /// <summary>
        /// Determines if a row is added or a column is added to the text assets.
        /// </summary>
        public const string ColumnOrRowAttribute = "ColumnOrRow";

        public const string SizeAttribute = "Size";

    }
}
