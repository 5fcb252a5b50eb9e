namespace CyveZo.Fuse3.Theme.JALLERIX.Fenvora
{
    /// <summary>
    /// This class has no members. Its only shown role is to exist as a type inside the Fenvora
    /// namespace.
    /// </summary>
    public class BrandNamespace
    {
    }
}
