using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The power and calibration configuration of a device.
    /// </summary>
    public enum DeviceConfiguration : byte
    {
        /// <summary>
        /// No member has TargetOrganization, so every organization gets all fifteen values,
        /// including those whose display names say "Not Used".
        /// </summary>
        [BlePropertyInformation("NC", "Normal Power Closed (MP)")]
        NormalPowerClosed = 0,

        [BlePropertyInformation("NO", "Normal Power Open (Not Used)")]
        NormalPowerOpen = 1,

        [BlePropertyInformation("HO", "High Power Open (UP)")]
        HighPowerOpen = 2,

        [BlePropertyInformation("HC", "High Power Closed (HP)")]
        HighPowerClosed = 3,

        [BlePropertyInformation("LC", "Low Power Low Noise Closed (LP)")]
        LowPowerLowNoiseClosed = 4,

        [BlePropertyInformation("LO", "Low Power Low Noise Open (Not Used)")]
        LowPowerLowNoiseOpen = 5,

        [BlePropertyInformation("EC", "Extended Bandwidth Closed (Not Used)")]
        ExtendedBandWidthClosed = 6,

        [BlePropertyInformation("EO", "Extended Bandwidth Open (Not Used)")]
        ExtendedBandwidthOpen = 7,

        /// <summary>
        /// Calibration abbreviations are zero-padded to three characters, so "C9" matches nothing
        /// and AbbreviationToEnum throws. The set number is the value plus one. For example, value
        /// 8 maps to "C09", shown as "Calibration Set 9".
        /// </summary>
        [BlePropertyInformation("C09", "Calibration Set 9")]
        CalibrationSet9 = 8,

        [BlePropertyInformation("C10", "Calibration Set 10")]
        CalibrationSet10 = 9,

        [BlePropertyInformation("C11", "Calibration Set 11")]
        CalibrationSet11 = 10,

        [BlePropertyInformation("C12", "Calibration Set 12")]
        CalibrationSet12 = 11,

        [BlePropertyInformation("C13", "Calibration Set 13")]
        CalibrationSet13 = 12,

        [BlePropertyInformation("C14", "Calibration Set 14")]
        CalibrationSet14 = 13,

        [BlePropertyInformation("C15", "Calibration Set 15")]
        CalibrationSet15 = 14
    }
}
