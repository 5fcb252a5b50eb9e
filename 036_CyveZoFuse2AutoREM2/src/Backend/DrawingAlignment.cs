/*
 * Lists anchor positions: the center, four edges and four corners.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum DrawingAlignment
    {
        Center,
        Top,
        Left,
        Right,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight

    }
}
