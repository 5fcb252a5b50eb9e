namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// The StretchMode determines how the source rectangle 
/// should be stretched to fill the destination rectangle
/// </summary>
public enum Stretch
{
    /// <summary>
    /// The source rectangle content is preserved. The image is not resized to fill the destination dimensions. 
    /// If the content is larger than the destination rectangle, it is clipped.
    /// This is equivalent to MIL_BITMAP_FILL_MODE.STDFILL_NONE
    /// </summary>
    None,

    /// <summary>
    /// The source rectangle content is stretched to fit into the destination rectangle. The aspect ratio is not preserved. 
    /// This is equivalent to MIL_BITMAP_FILL_MODE.STDFILL_FILL 
    /// </summary>
    Fill,

    /// <summary>
    /// The source rectangle content is resized to fit in the destination dimensions while it preserves its native aspect ratio. 
    /// This is equivalent to MIL_BITMAP_FILL_MODE.STDFILL_UNIFORM
    /// </summary>
    Uniform,

    /// <summary>
    /// The source rectangle content is resized to completely fill the destination rectangle while it preserves its native aspect ratio. 
    /// If the aspect ratio of the destination rectangle differs from the source, the source content is clipped to fit in the destination dimensions. 
    /// This is equivalent to MIL_BITMAP_FILL_MODE.STDFILL_UNIFORMTOFILL
    /// </summary>
    UniformToFill
}
