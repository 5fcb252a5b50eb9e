using System;

namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// The flags for text decorations to apply to text content.
/// </summary>
[Flags]
public enum TextDecorations
{
    /// <summary>
    /// No additional text decorations.
    /// </summary>
    None = 0,

    /// <summary>
    /// Text strikethrough decoration.
    /// </summary>
    Strikethrough = 1,

    /// <summary>
    /// Text underline decoration.
    /// </summary>
    Underline = 2,

    /// <summary>
    /// Text baseline decoration.
    /// </summary>
    Baseline = 4,

    /// <summary>
    /// Text over-line decoration.
    /// </summary>
    OverLine = 8
}
