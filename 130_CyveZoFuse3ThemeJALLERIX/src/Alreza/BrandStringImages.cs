using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Brand name for the Alreza edition, used to choose its images.
/// </summary>
public static class BrandStringImages
{
    public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
    
    /// <summary>
    /// This value must match how the brand's image resources are named.
    /// </summary>
    public static readonly string Brand = "Alreza";
    
}
