namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different dfs input type.
    /// </summary>
    public enum DfsInputType
    {
        /// <summary>
        /// No microphones.
        /// </summary>
        None = 0,

        /// <summary>
        /// One microphone.
        /// </summary>
        Omni = 1,

        /// <summary>
        /// Dual microphones.
        /// </summary>
        Dual = 2,

        /// <summary>
        /// Triple microphones.
        /// </summary>
        Triple = 3,
    }
}
