namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// State of the currently active product
    /// </summary>
    public enum ActiveProductState
    {
        /// <summary>
        /// The values follow one another from zero, so the order of these members fixes their
        /// numbers.
        /// </summary>
        None = 0,
        Connected,
        Disconnected,
        Simulated,
        SimulatedAndOtherSideConnected,
        Connecting,
        ConnectionLost,
        DFU,
        ConnectedDFU,
        Configured,
        Disabled,
        Mixed,
        Cloud,
        Remote,
        Local,
        /// <summary>
        /// A fresh instrument that holds no fitting yet.
        /// </summary>
        Virgin,
        /// <summary>
        /// The instrument's data can only be synchronized (308's reconfiguration menu).
        /// </summary>
        CanSynchronizeOnly
    }
}
