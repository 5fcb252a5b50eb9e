using System;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// A long-backed flag set; SupportsAll = -1 sets every bit, so it passes any HasFlag test.
    /// </summary>
    public enum ProductSupport : long
    { 
        SupportsAll = -1, 
        SupportsTSGOnly = 1,
        SupportsMFI = 1 << 1, // Support Max Fitting Information
        SupportsAutoPhone = 1 << 2,
        SupportsEar2Ear = 1 << 3,
        SupportsInsitu = 1 << 4,
        SupportsSatisfy = 1 << 5,
        SupportsEVFT = 1 << 6,
        SupportsPBVCASMultiButton = 1 << 7,
        SupportsTSGNaturalSounds = 1 << 8,
        SupportsLongPushEvents = 1 << 9,
        SupportsPediatrics = 1 << 10,
        SupportsLED = 1 << 11,
        SupportsRFT = 1 << 12,
        SupportsRFU = 1 << 13,
        SupportsMultiButton = 1 << 14,
        SupportsDisableDAIJump = 1 << 15,
        /// <summary>
        /// These members are marked obsolete with error set to true, so any use of them fails to
        /// compile, but their bits stay taken and must not be reused.
        /// </summary>
        [Obsolete("This Supports Option replaced by FrequencySet Property", true)]
        SupportsExtendedBandwidth = 1 << 16,
        [Obsolete("This Supports Option replaced by Price Point Accessories Validation", true)]
        SupportsBTBProgram = 1 << 17,
        [Obsolete("This Supports Option replaced by Price Point Accessories Validation", true)]
        SupportsStreamerProgram = 1 << 18,
        SupportsMFI2 = 1 << 19, // Support Max Fitting Information Version 2
        SupportsMaRIE = 1 << 20,
        SupportsActiveVent = 1 << 21,
        SupportsBimodalPairing = 1 << 22, /** Supports Pairing with CI (can apply bimodal)*/
        SupportsLEDLightPattern = 1 << 23,
        SupportsCrosBiCros = 1 << 24, /** CROS and BiCROS support*/
        SupportsAccelerometer = 1 << 25, /** Accelerometer Support*/
        SupportsCrosTx = 1 << 26,       // Supports support for MKx Cros Tx
        SupportsMixInStreaming = 1 << 27,       // CROS, BiCROS, CROSTx support
        SupportsHandsFree = 1 << 28,            // Support for Hands free.
        SupportsBleAudio = 1 << 29, // Support BLe Audio
        SupportsDNR = 1 << 30,       // Supports Dynamic Noise Reduction
        /// <summary>
        /// From bit 31 the shift is done on long; 1 &lt;&lt; 31 in int would be negative and
        /// sign-extend to cover all the upper bits.
        /// </summary>
        SupportsMultipleCommunications = (long)1 << 31,
        SupportsAutoStreamingMM = (long)1 << 32,    // All the AS support for all receiver starting with MK3.0 and 2024 receiver
        SupportsAutoStreamingTV = (long)1 << 33,    // All the AS support specific to TV argents. Thunderbox and 2024 lagents
        SupportsSyncSoftSwitching = (long)1 << 34,  // Support for Synchronous Soft Switching for HA+CI apply. Ignore CI framing
        SupportsDedicatedBimodal = (long)1 << 35,    // Support for Micon 3.9+ bimodal dedicated protocol.
    }

    /// <summary>
    /// The numbers are explicit, so reordering the members does not change stored or compared
    /// values.
    /// </summary>
    public enum ProgramPresetMode
    {
        Offline = 0, // Applied in offline mode.
        Normal = 1,  // Applied normally in an existing session.
        AutoProgram = 2, // Automatic program selection performed.
        Online = 3, // Applied in online mode - If not active need to activate.
        Preset = 4,
    }
}
