namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The dfs inputs of the input
    /// </summary>
    public enum DfsInputType
    {
        /// <summary>
        /// Used when no dfs inputs are connected to syn
        /// </summary>
        None = 0,

        /// <summary>
        /// Dfs inputs are Omni
        /// </summary>
        Omni = 1,

        /// <summary>
        /// Dfs inputs are Omni and all Dual mics
        /// </summary>
        Dual = 2,

        /// <summary>
        /// Dfs inputs are Omni and all Triple mics
        /// </summary>
        Triple = 3
    }
}
