namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    /// <summary>
    /// This class has no members. Its only shown role is to exist as a type inside the Mitano
    /// namespace.
    /// </summary>
    public class BrandNamespace
    {
    }
}
