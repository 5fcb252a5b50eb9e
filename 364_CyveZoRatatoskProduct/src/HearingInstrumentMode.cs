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
    }
}
