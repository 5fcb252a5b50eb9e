/*
 * Fixed Z-index tiers for chart elements, rising from the grid at zero through the curve and
 * above-curve levels to a top tier.
 */
namespace CyveZo.Fuse.UI.CustomChartBase
{
    public static class ChartZIndexLevel
    {
        public const int BaseGridLevel = 0;
        public const int BelowCurveLevel = 100;
        public const int BaseCurveLevel = 1000;
        public const int AboveCurveLowLevel = 2000;
        public const int AboveCurveHighLevel = 3000;
        public const int ChartTopLevel = 2147482647;
    }
}
