/*
 * Four int edges in Left, Top, Right, Bottom order, matching the Win32 RECT layout.
 */
namespace CyveZo.Fuse2.UICommon
{
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
