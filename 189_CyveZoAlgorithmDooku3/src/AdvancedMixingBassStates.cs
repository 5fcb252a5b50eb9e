namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The Bass state used to select center causal filters for Advanced Mixing programs
    /// </summary>
    public enum AdvancedMixingBassStates
    {
        /// <summary>
        /// The bass in directionality state
        /// </summary>
        DIR = 0,
        /// <summary>
        /// The bass in focus state
        /// </summary>
        FOC = 1
    }
}
