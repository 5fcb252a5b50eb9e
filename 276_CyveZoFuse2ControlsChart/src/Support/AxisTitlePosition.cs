/*
 * Public enumeration listing where an axis title can go, including Middle and None.
 */
namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public enum AxisTitlePosition
    {
        Bottom,
        Top,
        Left,
        Right,
        Middle,
        None
    };
}
