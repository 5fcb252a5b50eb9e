namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Describes what states an IHA can be in.  This is a bit encoded mask.
    /// </summary>
    [Serializable]
    [Flags]
    public enum HearingInstrumentState
    {
        /// <summary>
        /// IHA state is unknown
        /// </summary>
        /// <remarks>
        /// <para>Used if functional block is unknown, or if requesting current state triggers an exception</para>
        /// </remarks>
        Unknown = 0x00,

        /// <summary>
        /// IHA is in a fitting state
        /// </summary>
        /// <remarks>
        /// <para>The IHA audio channels are disabled</para>
        /// <para>Pairing service is active</para>
        /// <para>Fitting service is active</para>
        /// <para>Sensor and dev info services are always active</para>
        /// <para>GATT server is disabled</para>
        /// </remarks>
        Fitting = 0x01,

        /// <summary>
        /// IHA is in a charging state
        /// </summary>
        Charging = 0x02,

        /// <summary>
        /// IHA is in a state that permits fitting
        /// </summary>
        /// <remarks>
        /// <para>Used to determine if the IHA is currently able to communicate with the fitting software</para>
        /// </remarks>
        FittingIsAllowed = 0x04,

        /// <summary>
        /// IHA is in a streaming state
        /// </summary>
        /// <remarks>
        /// <para>IHA is streaming audio</para>
        /// </remarks>
        Streaming = 0x08,

        /// <summary>
        /// IHA DFU Mode
        /// </summary>
        DfuMode = 0x10,
    }
}
