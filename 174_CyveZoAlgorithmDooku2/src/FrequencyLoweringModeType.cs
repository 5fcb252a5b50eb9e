using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Enumeration that defines if frequency lowering is enabled for a given platform or not.
    /// </summary>
    [Flags]
    public enum FrequencyLoweringModeType
    {
        /// <summary>
        /// FrequencyLowering Off
        /// </summary>
        Off = 0x00,
        /// <summary>
        /// FrequencyLowering On
        /// </summary>
        On = 0x01
    }
}
