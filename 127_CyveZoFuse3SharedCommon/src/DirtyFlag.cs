/*
 * Three values, All, Host and HI, numbered implicitly 0 to 2; All is the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum DirtyFlag
    {
        All,
        Host,
        HI,
    }
}
