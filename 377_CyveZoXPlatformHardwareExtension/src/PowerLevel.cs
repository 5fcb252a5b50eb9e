namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Defines power levels available for Receiver Enabled Instruments
    /// </summary>
    public enum PowerLevel : byte
    {
        /// <summary>
        /// Low power receiver exists in the instrument
        /// </summary>
        Low = 0,

        /// <summary>
        /// Normal power receiver exists in the instrument
        /// </summary>
        Normal = 1,

        /// <summary>
        /// High power receiver exists in the instrument
        /// </summary>
        High = 2,

        /// <summary>
        /// Ultra high power receiver exists in the instrument
        /// </summary>
        Ultra = 3,
        /// <summary>
        /// Full power receiver exists in the instrument
        /// </summary>
        Full = 4,


        Unknown = 0xFF
    }
}
