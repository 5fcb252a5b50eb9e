namespace CyveZo.Fuse3.Native.Common
{
    /// <summary>
    /// The special window handles that SetWindowPos takes to place a window in the z-order.
    /// </summary>
    public enum HWND : long
    {
        HWND_TOPMOST = -1,
        HWND_NOTOPMOST = -2
    }
}
