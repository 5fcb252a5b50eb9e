namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// StretchDirection specifies the restrictions on scaling that should apply to the source content. 
/// UpOnly specifies that the content can only be scaled upward. 
/// If the content would be smaller than its parent via scaling, then it will be larger instead. The reverse is true of DownOnly.
/// Finally, Both specifies that content can be scaled arbitrarily.           
/// </summary>
public enum StretchDirection
{
    /// <summary>
    /// Specifies to only apply to upward scaling of the content
    /// </summary>
    UpOnly,

    /// <summary>
    /// Specifies to only apply to downward scaling of the content 
    /// </summary>
    DownOnly,

    /// <summary>
    /// Specifies to apply to scaling of the content both up and down             
    /// </summary>
    Both
}
