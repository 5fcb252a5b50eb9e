namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Empty marker type. ToBrandNamespace returns it to identify the Alreza theme group.
/// </summary>
public class BrandNamespace
{
}
