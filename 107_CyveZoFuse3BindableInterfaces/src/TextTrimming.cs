namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Describes how to treat text that exceeds the width of the line in a paragraph.
/// </summary>
public enum TextTrimming
{
    /// <summary>
    /// Lines are not truncated. Instead, characters in the line overflow the paragraph width and display to the right edge of Width specified by the application.
    /// </summary>
    None,

    /// <summary>
    /// Characters that do not fit in the Width are truncated. Specify CharacterEllipsis to explicitly select this option.
    /// </summary>
    CharacterEllipsis,

    /// <summary>
    /// Words that do not fit in the Width are truncated.
    /// </summary>
    WordEllipsis
}
