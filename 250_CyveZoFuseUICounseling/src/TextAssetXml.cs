/*
 * Attribute names for text assets: the text's string ID, its styling (foreground, size, weight,
 * margin, bullet visibility), and its grid placement, alignment and maximum width.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class TextAssetXml : Constants
    {
        /// <summary>
        /// StringID for the Text of the TextAsset.
        /// </summary>
        public const string TextAttribute = "Text";

        public const string ForegroundAttribute = "Foreground";

        public const string SizeAttribute = "Size";

        public const string WeightAttribute = "Weight";

        public const string MarginAttribute = "Margin";

        public const string BulletVisibilityAttribute = "BulletVisibility";

        /// <summary>
        /// Row, RowSpan, Column and ColumnSpan use the same attribute names as ImageAssetXml.
        /// </summary>
        public const string RowAttribute = "Row";
        public const string RowSpanAttribute = "RowSpan";
        public const string ColumnAttribute = "Column";
        public const string ColumnSpanAttribute = "ColumnSpan";
        public const string VerticalAlignmnentAttribute = "VerticalAlignment";
        public const string HorizontalAlignmentAttribute = "HorizontalAlignment";
        public const string MaxWidthAttribute = "MaxWidth";
    }
}
