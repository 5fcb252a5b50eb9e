namespace CyveZo.Fuse2.Controls.Chart.Support
{
    /// <summary>
    /// How responses are shown. The value 3 is the combination of Masked (1) and NoResponse (2).
    /// </summary>
    public enum MaskingMode
    {
        /// <summary>
        /// No masking mode.
        /// </summary>
        None = 0,

        /// <summary>
        /// A mask response.
        /// </summary>
        Masked = 1,

        /// <summary>
        /// Hide the response, and do not show a mask.
        /// </summary>
        NoResponse = 2,

        /// <summary>
        /// Use both masked and no response modes.
        /// </summary>
        MaskedAndNoResponse = 3
    }
}
