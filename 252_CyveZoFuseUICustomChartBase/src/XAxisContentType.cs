namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// The summaries give example ranges only; nothing here enforces them.
    /// </summary>
    public enum XAxisContentType
    {
        /// <summary>
        /// X Axis will be displayed with Frequency values (200-8000)Hz
        /// </summary>
        Frequencies,
        /// <summary>
        /// X Axis will be displayed with decibels values(-10-120)dB
        /// </summary>
        dB_SPL
    }

    public enum XAxisDisplay
    {
        /// <summary>
        /// Display x axis on Top of the chart
        /// </summary>
        Top,
        /// <summary>
        /// Display x axis below the chart
        /// </summary>
        Bottom
    }

    public enum XAxisScaleType
    {
        /// <summary>
        /// X Axis will be Linear scale
        /// </summary>
        Linear,
        /// <summary>
        /// X Axis will be LOGarithmic scale
        /// </summary>
        Logarithmic
    }
}
