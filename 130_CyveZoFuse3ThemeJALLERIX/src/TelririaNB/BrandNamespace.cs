namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// An empty class in the TelririaNB namespace. It has no members beyond a public parameterless
    /// constructor.
    /// </summary>
    public class BrandNamespace
    {
        public BrandNamespace() { }
    }
}
