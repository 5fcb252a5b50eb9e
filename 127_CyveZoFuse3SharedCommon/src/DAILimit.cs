/*
 * Three limit choices numbered implicitly 0 to 2; None is the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum DAILimit
    {
        None,
        LastOne,
        LastTwo,
    }
}
