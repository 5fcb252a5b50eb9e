using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.GartaVan;

/// <summary>
/// Brand name for GartaVan, used to choose its images.
/// </summary>
public static class BrandStringImages
{
    public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
    
    /// <summary>
    /// Must match how the brand's image resources are named.
    /// </summary>
    public static readonly string Brand = "GartaVan";
    
}
