namespace CyveZo.Fuse.UI.CustomChartBase
{
    public enum YAxisDisplay
    {
        /// <summary>
        /// Display Labels on left of the chart
        /// </summary>
        Left,
        /// <summary>
        /// Display Label sou right of the chart
        /// </summary>
        Right

    }
    /// <summary>
    /// The underlying values are the dB step sizes themselves, so a cast to int gives the
    /// increment.
    /// </summary>
    public enum YTickIncrement
    {
        /// <summary>
        /// Display Ticks every five increments(dB)
        /// </summary>
        Five = 5,
        /// <summary>
        /// Display Ticks every ten increments(dB)
        /// </summary>
        Ten = 10,
        /// <summary>
        /// Display Ticks every fifteen increments(dB)
        /// </summary>
        Fifteen = 15,
        /// <summary>
        /// Display Ticks every twenty increments(dB)
        /// </summary>
        Twenty = 20
    }
}
