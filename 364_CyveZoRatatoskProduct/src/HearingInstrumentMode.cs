namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// The HearingInstrumentMode enumeration specifies Online or Offline mode
    /// </summary>
    /// <remarks>
    /// The Offline mode runs with a simulated IHA
    /// </remarks>
    [Serializable]
    public enum HearingInstrumentMode
    {
        /// <summary>
        /// The Online mode makes it possible to proceed with an Hearing Instrument session using a real IHA
        /// </summary>
        Online,

        /// <summary>
        /// The Offline mode makes it possible to proceed with an Hearing Instrument session using a simulated IHA
        /// </summary>
        Offline,

        /// <summary>
        /// Connected for monitoring only; settings are not written.
        /// </summary>
        Monitor,

        /// <summary>
        /// Connected while no program runs.
        /// </summary>
        Standby,

        /// <summary>
        /// Set before the instrument is disconnected.
        /// </summary>
        Off,

        Pairing,

        OutOfTheBox,
    }
}
