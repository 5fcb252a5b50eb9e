/*
 * Public enumeration of Left or Right, stored by the column series as its Direction.
 */
namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public enum Direction
    {
        Left,
        Right,
    }
}
