/*
 * Public enumeration of chart kinds: Bar, Line, None and StackedBar.
 */
namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public enum ChartType
    {
        Bar,
        Line,
        None,
        StackedBar
    };
}
