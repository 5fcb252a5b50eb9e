namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The FRM filter mode for the FRM (frequency response modifier)
    /// </summary>
    public enum FrmFilterMode
    {
        /// <summary>
        /// No filtering. Used for bypass and single FRM (frequency response modifier) only.
        /// </summary>
        None = 0, // No filter

        /// <summary>
        /// Standard filtering used for cascaded FRMs (frequency response modifier).
        /// </summary>
        FrmFilter = 1, // Standard cascaded FRM filtering

        /// <summary>
        /// Direct filtering of the signal using the response.
        /// </summary>
        Direct = 2 // Direct filtering of the signal using the complex response
    }
}
