namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan;

/// <summary>
/// An empty class that gives the Prinovan namespace a type to reference.
/// </summary>
public class BrandNamespace
{
}
