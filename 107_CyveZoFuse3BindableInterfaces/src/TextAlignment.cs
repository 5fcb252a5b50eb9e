namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Describes the horizontal text-alignment setting for a paragraph.
/// </summary>
public enum TextAlignment
{
    /// <summary>
    /// Text is aligned to the left edge of the line, which is equivalent to far on the axis that corresponds to reading for the related FlowDirection.
    /// </summary>
    Left,

    /// <summary>
    /// Text is aligned to the right.
    /// </summary>
    Right,

    /// <summary>
    /// Text is aligned to the center.
    /// </summary>
    Center,

    /// <summary>
    /// Text is stretched to fill the entire width of the paragraph.
    /// </summary>
    Justify
}
