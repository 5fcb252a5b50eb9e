using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Defines the font size from design reference
    /// </summary>
    public enum FontSize
    {
        /// <summary>
        /// Style is typically for page heading. The font is humanist in style and is Bold
        /// </summary>
        H1,
        /// <summary>
        /// Style primarily for section headings. The font is humanist in style and is Bold.
        /// </summary>
        H2,
        /// <summary>
        /// Style is typically for the page element headings. The font is humanist in style, and Bold 
        /// </summary>
        H3,
        /// <summary>
        /// Style is typically for small page element header.The font is humanist in style and is Medium
        /// </summary>
        Element,
        /// <summary>
        /// Style is the standard text font. The font is humanist in style and is Regular
        /// </summary>
        Body,
        /// <summary>
        /// Style is typically for small, detailed text and link copy.The font is humanist in style and is Regular
        /// </summary>
        Label,
        /// <summary>
        /// Default size of H1 meant for static images
        /// </summary>
        H1Static,
        /// <summary>
        /// Default size of H2 meant for static images
        /// </summary>
        H2Static,
        /// <summary>
        /// Default size of H3 meant for static images
        /// </summary>
        H3Static,
        /// <summary>
        /// Default size of Element meant for static images
        /// </summary>
        ElementStatic,
        /// <summary>
        /// Default size of Body meant for static images
        /// </summary>
        BodyStatic,
        /// <summary>
        /// Default size of Label meant for static images
        /// </summary>
        LabelStatic,
        Smallest,
        Small,
        Medium,
        H5,
        Normal,
        Footnote,
        Xl,
        FontSizeSecondaryLarge
    }
}
