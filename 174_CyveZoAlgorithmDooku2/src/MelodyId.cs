namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different melodies.
    /// </summary>
    public enum MelodyId
    {
        /// <summary>
        /// No melody.
        /// </summary>
        Idle = 0,

        /// <summary>
        /// Melody for indicating that the first preset is adjusted.
        /// </summary>
        Preset1 = 1,

        /// <summary>
        /// Melody for indicating that the second preset is adjusted.
        /// </summary>
        Preset2 = 2,

        /// <summary>
        /// Melody for indicating that the third preset is adjusted.
        /// </summary>
        Preset3 = 3,

        /// <summary>
        /// Melody for indicating that the fourth preset is adjusted.
        /// </summary>
        Preset4 = 4,

        /// <summary>
        /// Melody for indicating a volume change.
        /// </summary>
        VolumeChange = 5,

        /// <summary>
        /// Melody for indicating that minimum or maximum volume has been reached. 
        /// </summary>
        VolumeLimit = 6,

        /// <summary>
        /// Melody for indicating low battery.
        /// </summary>
        LowBatWarning = 7,

        /// <summary>
        /// Melody for indicating that a reset is initiated.
        /// </summary>
        PowerDown = 8,

        /// <summary>
        /// Melody for indicating delayed activation mode with 10 seconds delay.
        /// </summary>
        DelayedActivation10 = 9,

        /// <summary>
        /// Melody for indicating automatic mode by telecoil.
        /// </summary>
        AutoPhone = 10,

        /// <summary>
        /// Melody for indicating Direct Audio Input (DAI) mode.
        /// </summary>
        DAI = 11,

        /// <summary>
        /// Melody for indicating External Streaming with full volume control over external input.
        /// </summary>
        ExternalStreamingEnabled = 12,

        /// <summary>
        /// Melody for indicating that wireless pairing has succeeded.
        /// </summary>
        WirelessPairingSucceeded = 13,

        /// <summary>
        /// Melody for indicating Bluetooth phone call.
        /// </summary>
        BluetoothPhoneRinging = 14,

        /// <summary>
        /// Melody for indicating delayed activation due to flight mode.
        /// </summary>
        DelayedActivationFlightMode = 15,

        /// <summary>
        /// Melody for indicating that BTB streaming is enabled.
        /// </summary>
        BTBStreamingEnabled = 16,

        /// <summary>
        /// Melody for indicating device diagnostics.
        /// </summary>
        DeviceDiagnostics = 17,

        /// <summary>
        /// Melody for indicating wireless exit mode.
        /// </summary>
        WirelessExit = 18,

        /// <summary>
        /// Melody for indicating delayed activation mode with 20 seconds delay.
        /// </summary>
        DelayedActivation20 = 19,

        /// <summary>
        /// Melody for indicating delayed activation mode with 30 seconds delay.
        /// </summary>
        DelayedActivation30 = 20,

        /// <summary>
        /// Melody for indicating delayed activation mode with 5 seconds delay.
        /// </summary>
        DelayedActivation5 = 21,

        /// <summary>
        /// Melody for indicating the receiver has detected an error (short/open/short to VBAT/TA).
        /// </summary>
        ReceiverErrorDetected = 22,


        /// <summary>
        /// Melody for indicating release build is active.
        /// </summary>
        Kill = 23,
        
        /// <summary>
        /// Melody for indicating that the HA is busy.
        /// </summary>
        Busy = 24,
    }
}
