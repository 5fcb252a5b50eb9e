/*
 * Resource key strings for font sizes and control heights; a key must match its resource character
 * for character.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public class DynamicSizingConstants
    {
        public const string H1 = "H1FontSize";

        public const string H2 = "H2FontSize";

        public const string H3 = "H3FontSize";

        public const string ELEMENT = "ElementFontSize";

        public const string BODY = "BodyFontSize";

        public const string LABEL = "LabelFontSize";

        /// <summary>
        /// Each _LARGE key equals its base key with Large inserted before FontSize, e.g. H1FontSize
        /// becomes H1LargeFontSize.
        /// </summary>
        public const string H1_LARGE = "H1LargeFontSize";

        public const string H2_LARGE = "H2LargeFontSize";

        public const string H3_LARGE = "H3LargeFontSize";

        public const string ELEMENT_LARGE = "ElementLargeFontSize";

        public const string BODY_LARGE = "BodyLargeFontSize";

        public const string LABEL_LARGE = "LabelLargeFontSize";

        public const string NAVIGATION = "NavigationHeight";

        public const string GRID_VIEW_COLUMN_HEIGHT = "GridViewColumnHight";

        public const string RADIO_CHECK = "RadioCheckHeight";

        public const string SMALL_BUTTON = "SmallButtonHeight";

        public const string LARGE_BUTTON = "LargeButtonHeight";

        public const string ENTRY = "EntryHeight";

        public const string COMBOBOX = "ComboBoxHeight";

        public const string COMBOBOX_ITEM = "ComboBoxItemHeight";

        /// <summary>
        /// The fragment that separates each _LARGE key from its base key.
        /// </summary>
        public const string LARGE = "Large";
    }
}
