/*
 * An instantiable class whose only member is an explicit public parameterless constructor.
 */
namespace CyveZo.Fuse3.Theme.JALLERIX.GARRADEX
{
    public class BrandNamespace
    {
        public BrandNamespace()
        {
        }
    }
}
