namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different bandwidth type.
    /// </summary>
    public enum BandwidthType
    {
        /// <summary>
        /// 6 kHz bandwidth
        /// </summary>
        Bandwidth_6kHz = 0x0,

        /// <summary>
        /// 7 kHz bandwidth
        /// </summary>
        Bandwidth_7kHz = 0x1,

        /// <summary>
        /// 8 kHz bandwidth
        /// </summary>
        Bandwidth_8kHz = 0x2,

        /// <summary>
        /// 9 kHz bandwidth
        /// </summary>
        Bandwidth_9kHz = 0x3,

        /// <summary>
        /// 10 kHz bandwidth
        /// </summary>
        Bandwidth_10kHz = 0x4
    }
}
