namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// How far the environment synchronizer trims the DSP commands that the current environment already covers.
    /// </summary>
    public enum OptimizationType
    {
        /// <summary>
        /// Nothing is trimmed; the environment itself is synchronized.
        /// </summary>
        Off,

        /// <summary>
        /// Trims only for synchronizations other than updates only and all items.
        /// </summary>
        FinalizationOnly,

        /// <summary>
        /// Trims on every synchronization.
        /// </summary>
        Full,
    }
}
