/*
 * Four members with explicit values 0 to 3; the default is PP.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum SPDEnumTypes
    {
        PP = 0,
        FF = 1,
        EV = 2,
        BR = 3
    }
}
