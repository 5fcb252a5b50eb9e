namespace CyveZo.Fuse3.Theme.JALLERIX.Obrirex;

/// <summary>
/// An empty class that gives the Obrirex namespace a type to reference.
/// </summary>
public class BrandNamespace
{
}
