/*
 * View names that region navigation calls use to find the gain adjustment views.
 */
namespace CyveZo.Fuse2.GainAdjustment.Support;
public class GainAdjustmentNames
{
    public const string FittingSections = "FittingSectionsView";
    public const string GainCharts = "GainChartsView";
    public const string GainGrid = "GainGridView";

}
