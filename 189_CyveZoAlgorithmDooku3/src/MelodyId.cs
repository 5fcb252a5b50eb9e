/*
 * Melody identifiers with explicit values 0 to 24, with Idle at 0.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum MelodyId
    {
        Idle = 0,
        Preset1 = 1,
        Preset2 = 2,
        Preset3 = 3,
        Preset4 = 4,
        VolumeChange = 5,
        VolumeLimit = 6,
        LowBatWarning = 7,
        PowerDown = 8,
        /// <summary>
        /// The number in each DelayedActivation name is not its value and the names are not in
        /// numeric order: 10 is value 9, 20 and 30 are 19 and 20, and 5 is 21.
        /// </summary>
        DelayedActivation10 = 9,
        AutoPhone = 10,
        DAI = 11,
        ExternalStreamingEnabled = 12,
        WirelessPairingSucceeded = 13,
        BluetoothPhoneRinging = 14,
        DelayedActivationFlightMode = 15,
        BTBStreamingEnabled = 16,
        DeviceDiagnostics = 17,
        WirelessExit = 18,
        DelayedActivation20 = 19,
        DelayedActivation30 = 20,
        DelayedActivation5 = 21,
        ReceiverErrorDetected = 22,
        Kill = 23,
        Busy = 24
    }
}
