namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Describes how a child element is vertically positioned or stretched within a parent's layout slot.
/// </summary>
public enum VerticalAlignment
{
    /// <summary>
    /// The child element is aligned to the top of the layout slot for the parent element.
    /// </summary>
    Top,

    /// <summary>
    /// The child element is aligned to the center of the parent's layout slot. 
    /// </summary>
    Center,

    /// <summary>
    /// The child element is aligned to the bottom of the layout slot for the parent element.
    /// </summary>
    Bottom,

    /// <summary>
    /// The child element stretches to fill the parent's layout slot. Content is considered to have NaN size in order to fill the slot.
    /// </summary>
    Stretch
}
