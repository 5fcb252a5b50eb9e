namespace CyveZo.Fuse3.Theme.JALLERIX.TorviNor
{
    /// <summary>
    /// This class has no members. Its only shown role is to exist as a type inside the TorviNor
    /// namespace.
    /// </summary>
    public class BrandNamespace
    {
    }
}
