namespace CyveZo.Fuse.UI.CustomChartBase
{
    public enum ShadeDirection
    {
        /// <summary>
        /// All the area of the polygon you draw will be deducted from the parent control(mainChart) that is shaded 
        /// </summary>
        ShadeToMinIntensity,
        /// <summary>
        /// All the area of the polygon you draw will be shaded quarterly(1/4) in the parent control(mainChart)
        /// </summary>
        ShadeToMaxIntensity
    }
}
