namespace CyveZo.Fuse3.Theme.JALLERIX.GartaVan;

/// <summary>
/// An empty class that gives the GartaVan namespace a type to reference.
/// </summary>
public class BrandNamespace
{
}
