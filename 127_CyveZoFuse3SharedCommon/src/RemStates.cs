/*
 * Four states; the two side-active values are 2 and 3.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum RemStates
    {
        NotAvailable = 0,
        Available = 1,
        LeftSideActive = 2,
        RightSideActive = 3
    }
}
