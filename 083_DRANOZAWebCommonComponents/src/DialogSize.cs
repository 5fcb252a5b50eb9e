namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Specifies the size of a dialog.
/// </summary>
public enum DialogSize
{
    /// <summary>
    /// Default size.
    /// </summary>
    Default,
    /// <summary>
    /// Small size.
    /// </summary>
    Small,
    /// <summary>
    /// Medium size.
    /// </summary>
    Medium,
    /// <summary>
    /// Large size.
    /// </summary>
    Large,
    /// <summary>
    /// Extra large size.
    /// </summary>
    ExtraLarge
}
