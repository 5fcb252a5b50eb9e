namespace CyveZo.Algorithm.Dooku3
{
    using System.Xml.Serialization;

    /// <summary>
    /// Frequency lowering mode
    /// </summary>
    public enum FrequencyLoweringModeType
    {
        /// <summary>
        /// when mode is off, frequency lowering is disabled
        /// </summary>
        Off,

        /// <summary>
        /// when mode is on, frequency lowering is enabled
        /// </summary>
        On,
    }
}
