namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Cros bi cros modes
    /// </summary>
    public enum CrosBiCrosType
    {
        /// <summary>
        /// Cros bi cros off
        /// </summary>
        Off = 0,

        /// <summary>
        /// Data receiver
        /// </summary>
        Receiver = 1,

        /// <summary>
        /// Data transmitter
        /// </summary>
        Transmitter = 2,

        /// <summary>
        /// Data transmitter - no masker info
        /// </summary>
        TransmitterNoMI = 3,
    }
}
