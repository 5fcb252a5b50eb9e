/*
 * An instantiable class whose only member is an explicit public parameterless constructor.
 */
namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
{
    public class BrandNamespace
    {
        public BrandNamespace()
        {
        }
    }
}
