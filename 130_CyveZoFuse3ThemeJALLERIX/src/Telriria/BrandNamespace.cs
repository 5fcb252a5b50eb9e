namespace CyveZo.Fuse3.Theme.JALLERIX.Telriria
{
    /// <summary>
    /// An empty class in the Telriria namespace. It has no members beyond a public parameterless
    /// constructor.
    /// </summary>
    public class BrandNamespace
    {
        public BrandNamespace() { }
    }
}
