namespace CyveZo.Fuse3.Theme.JALLERIX.GN
{
    /// <summary>
    /// This class has no members. Its only shown role is to exist as a type inside the DRANOZA
    /// namespace.
    /// </summary>
    public class BrandNamespace
    {
    }
}
