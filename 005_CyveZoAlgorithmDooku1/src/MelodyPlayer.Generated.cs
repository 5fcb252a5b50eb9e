#region Melody enum

using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// The order of these members sets both the id played on the device and each tone's slot in the
    /// level array (value minus one). Inserting or reordering members moves both.
    /// </summary>
    public enum MelodyId : int
    {                                                           // Fitting Parameters
        /// <summary>
        /// Idle has value 0 and no slot in the level array, which is why indexing starts at
        /// Preset1.
        /// </summary>
        Idle,
        Preset1,                                                // Melody Player Preset 1 Level
        Preset2,                                                // Melody Player Preset 2 Level
        Preset3,                                                // Melody Player Preset 3 Level
        Preset4,                                                // Melody Player Preset 4 Level
        VolumeChange,                                           // Melody Player Volume Change Level
        VolumeLimit,                                            // Melody Player Volume Limit Level
        LowBatWarning,                                          // Melody Player Low Battery Warning Level
        PowerDown,                                              // Melody Player Power Down Level
        /// <summary>
        /// DelayedActivationLevel is stored and read back through this member.
        /// </summary>
        DelayedActivation10,                                    // Melody Player Activation Level
        AutoPhone,                                              // Melody Player Auto Phone Level
        DAI,                                                    // Melody Player DAI Level
        ExternalStreamingEnabled,                               // Melody Player External Streaming Enabled Level
        WirelessPairingSucceeded,                               // Melody Player Wireless Pairing Success Level
        BluetoothPhoneRinging,                                  // Melody Player Bluetooth PhoneRinging Level
        DelayedActivationFlightMode,                            // Melody Player DelayedActivationFlightMode Level
        BTBStreamingEnabled,                                    // Melody Player BTBStreaming Level
        DeviceDiagnostics,                                      // Melody Player DeviceDiagnostics Level
        WirelessExit,                                           // Melody Player WirelessExit Level
        /// <summary>
        /// The next three members are filled from DelayedActivationLevel by the encoder.
        /// </summary>
        DelayedActivation20,                                    // Melody Player Delayed Activation 20 Level
        DelayedActivation30,                                    // Melody Player Delayed Activation 30 Level
        DelayedActivation5,                                     // Melody Player Delayed Activation 5 Level
        /// <summary>
        /// Abort plays this member to stop playback. It lies past the 21 encoded levels, so it has
        /// no level.
        /// </summary>
        Kill,
        Busy
    }
}
#endregion
