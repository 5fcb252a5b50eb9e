/*
 * Public enumeration naming the two chart axes, X and Y.
 */
namespace CyveZo.Fuse2.Controls.Chart
{
    public enum AxisType
    {
        X,
        Y,
    }
}
