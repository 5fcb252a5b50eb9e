/*
 * Enumerates the power, calibration, receiver and build configurations a device can report, as a
 * byte-backed enum whose values run without gaps from 0 to 62. Each member carries its BLE
 * abbreviation and a display name via BlePropertyInformation. BlePropertyHandler builds its
 * lookups from every member and throws if any member lacks the attribute. No member has
 * TargetOrganization, so the organization filter keeps all of them whatever organization is
 * requested.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The power and calibration configuration of a device.
    /// </summary>
    public enum DeviceConfiguration : byte
    {
        /// <summary>
        /// Value 0 doubles as default(DeviceConfiguration), so an unassigned field reads as
        /// NormalPowerClosed.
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
        /// Calibration sets are numbered one above their value: C09 is 8 and C15 is 14. The zero in
        /// "C09" is part of the abbreviation, so "C9" would not match.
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
        CalibrationSet15 = 14,

        /// <summary>
        /// These abbreviations are lowercase and compared with ordinal string equality, so "I13"
        /// finds nothing.
        /// </summary>
        [BlePropertyInformation("i13", "i13")]
        i13 = 15,

        [BlePropertyInformation("i16", "i16")]
        i16 = 16,

        [BlePropertyInformation("i20", "i20")]
        i20 = 17,

        [BlePropertyInformation("i25", "i25")]
        i25 = 18,

        /// <summary>
        /// The detectable variants add D to the base abbreviation, and "i13D" (19) and "i13" (15)
        /// are separate keys.
        /// </summary>
        [BlePropertyInformation("i13D", "i13 Detectable")]
        i13_Detectable = 19,

        [BlePropertyInformation("i16D", "i16 Detectable")]
        i16_Detectable = 20,

        [BlePropertyInformation("OCT", "Octopus")]
        Octopus = 21,

        [BlePropertyInformation("DR40", "Dynamic Range 40 NM")]
        DynamicRange40NM = 22,

        /// <summary>
        /// The suffix letters are part of the key: "DR40RL" (23) and "DR40" (22) are different
        /// members, and each needs its exact string.
        /// </summary>
        [BlePropertyInformation("DR40RL", "Dynamic Range 40 NM (Right AC115, Left AC175)")]
        DynamicRange40NM_Right_AC115_Left_AC175 = 23,

        [BlePropertyInformation("DR60", "Dynamic Range 60 NM")]
        DynamicRange60NM = 24,

        [BlePropertyInformation("DR60RR", "Dynamic Range 60 NM (Right AC115, Left AC115)")]
        DynamicRange60NM_Right_AC115_Left_AC115 = 25,

        [BlePropertyInformation("DR60LR", "Dynamic Range 60 NM (Right AC175, Left AC115)")]
        DynamicRange60NM_Right_AC175_Left_AC115 = 26,

        [BlePropertyInformation("DR70", "Dynamic Range 70")]
        DynamicRange70 = 27,

        [BlePropertyInformation("DR100", "Dynamic Range 100")]
        DynamicRange100 = 28,

        /// <summary>
        /// Undefined (29) and NotDefined (50) are distinct members with distinct abbreviations,
        /// "UND" and "NotDefined", and each string maps only to its own value.
        /// </summary>
        [BlePropertyInformation("UND", "Undefined")]
        Undefined = 29,

        [BlePropertyInformation("MRD", "MaRIE Receiver (MRD)")]
        MRD = 30,

        /// <summary>
        /// The abbreviations "RIE", "BTE", "CIC" and "CROS" also occur in FormFactor.
        /// BlePropertyHandler keeps its static tables per closed generic type, so they do not
        /// collide.
        /// </summary>
        [BlePropertyInformation("RIE", "Receiver in the Ear (RIE)")]
        RIE = 31,

        [BlePropertyInformation("BTE", "Behind the Ear (BTE)")]
        BTE = 32,

        [BlePropertyInformation("CIC", "Completely in the Canal (CIC)")]
        CIC = 33,

        /// <summary>
        /// The Packy and Zuffen pairs (34–41) use the full member name as both abbreviation and
        /// display name.
        /// </summary>
        [BlePropertyInformation("ConsonantEmphasisPacky", "ConsonantEmphasisPacky")]
        ConsonantEmphasisPacky = 34,

        [BlePropertyInformation("ConsonantEmphasisZuffen", "ConsonantEmphasisZuffen")]
        ConsonantEmphasisZuffen = 35,

        [BlePropertyInformation("CustomConnectorPacky", "CustomConnectorPacky")]
        CustomConnectorPacky = 36,

        [BlePropertyInformation("CustomConnectorZuffen", "CustomConnectorZuffen")]
        CustomConnectorZuffen = 37,

        [BlePropertyInformation("PotentiometerPacky", "PotentiometerPacky")]
        PotentiometerPacky = 38,

        [BlePropertyInformation("PotentiometerZuffen", "PotentiometerZuffen")]
        PotentiometerZuffen = 39,

        [BlePropertyInformation("RicPacky", "RicPacky")]
        RicPacky = 40,

        [BlePropertyInformation("RicZuffen", "RicZuffen")]
        RicZuffen = 41,

        [BlePropertyInformation("CROS", "Contralateral Routing Of Signals (CROS)")]
        CROS = 42,

        [BlePropertyInformation("CrosTx", "CROS Transmitter")]
        CrosTx = 43,

        [BlePropertyInformation("MaRIE", "MaRIE")]
        MaRIE = 44,

        [BlePropertyInformation("Universal", "Universal")]
        Universal = 45,

        [BlePropertyInformation("BaseCalibration", "Base Calibration")]
        BaseCalibration = 46,

        [BlePropertyInformation("CustomSculpted", "Custom Sculpted")]
        CustomSculpted = 47,

        [BlePropertyInformation("Fiber", "Fiber")]
        Fiber = 48,

        [BlePropertyInformation("NoXTera", "No XTera")]
        NoXTera = 49,

        [BlePropertyInformation("NotDefined", "Not Defined")]
        NotDefined = 50,

        /// <summary>
        /// Receiver0 through Receiver3 take values 51 to 54, so the receiver number is the value
        /// minus 51.
        /// </summary>
        [BlePropertyInformation("R0", "Receiver 0")]
        Receiver0 = 51,

        [BlePropertyInformation("R1", "Receiver 1")]
        Receiver1 = 52,

        [BlePropertyInformation("R2", "Receiver 2")]
        Receiver2 = 53,

        [BlePropertyInformation("R3", "Receiver 3")]
        Receiver3 = 54,

        [BlePropertyInformation("T0", "Tube 0")]
        Tube0 = 55,

        [BlePropertyInformation("T1", "Tube 1")]
        Tube1 = 56,

        [BlePropertyInformation("MT", "Microphone and Telecoil")]
        MicAndTelecoil = 57,

        [BlePropertyInformation("WT", "With Transducer")]
        WithTransducer = 58,

        [BlePropertyInformation("BAHA", "Baha")]
        Baha = 59,

        [BlePropertyInformation("TR", "Two Receivers")]
        TwoReceivers = 60,

        [BlePropertyInformation("OLP", "One Low Power")]
        OneLowPower = 61,

        /// <summary>
        /// TwoPin (62) is the highest value. A byte above 62 cast to this enum has no entry, and
        /// EnumToAbbreviation returns null for it.
        /// </summary>
        [BlePropertyInformation("TP", "Two Pin")]
        TwoPin = 62
    }
}
