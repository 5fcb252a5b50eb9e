
namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different themes for <see cref="InputSwitchOutputs.Melody"/> parameter setup. 
    /// </summary>
    public enum MelodyTheme
    {
        /// <summary>
        /// Melody theme1.
        /// </summary>
        Theme1 = 0,

        /// <summary>
        /// Melody theme2.
        /// </summary>
        Theme2 = 1,

        /// <summary>
        /// Melody theme3.
        /// </summary>
        Theme3 = 2
    }
}
