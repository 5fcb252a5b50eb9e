/*
 * An instantiable class whose only member is an explicit public parameterless constructor.
 */
namespace CyveZo.Fuse3.Theme.JALLERIX.CyveZo
{
    public class BrandNamespace
    {
        public BrandNamespace()
        {
        }
    }
}
