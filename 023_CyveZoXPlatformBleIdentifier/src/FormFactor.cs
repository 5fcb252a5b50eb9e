/*
 * Enumerates the device form factors reported over BLE, as a byte-backed enum with gaps between
 * its values. Each member carries its abbreviation and display name through
 * BlePropertyInformation. Some members also carry TargetOrganization, which
 * OrganizationBlePropertiesHelper uses to decide which members an organization sees: 16 are tagged
 * GN, two are tagged Callano, and the other 50 carry no tag and are listed for every organization.
 * Because Enum.GetValues orders by value, listings do not follow declaration order.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;
using CyveZo.XPlatform.BleIdentifier.Organization;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The form factor of a device.
    /// </summary>
    public enum FormFactor : byte
    {
        /// <summary>
        /// Members tagged DRANOZA are listed for DRANOZA or when no organization is given, and
        /// never for Callano.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("BTE", "Behind the Ear (BTE)")]
        BehindTheEar = 0,

        /// <summary>
        /// Tagged GN like the members around it, so a Callano request drops it while GN or a null
        /// organization keeps it.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("PBTE", "Power Behind the Ear (PBTE)")]
        PowerBehindTheEar = 1,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MBTE", "Mini Behind the Ear (MBTE)")]
        MiniBehindTheEar = 2,

        /// <summary>
        /// Its abbreviation "RIE" is also used by RIE (31). For that string, AbbreviationToEnum's
        /// SingleOrDefault finds two pairs and throws InvalidOperationException instead of
        /// returning either member. EnumToAbbreviation still returns "RIE" for both.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("RIE", "Reciever In the Ear (RIE)")]
        RecieverInTheEar = 3,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MRIE", "Mini Reciever In the Ear (MRIE)")]
        MiniRecieverInTheEar = 4,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("ITE", "In The Ear (ITE)")]
        InTheEar = 5,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MITE", "Microphone In The Ear (MITE)")]
        MicrophoneInTheEar = 6,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("ITC", "In The Canal (ITC)")]
        InTheCanal = 7,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MITC", "Micorphone In The Canal (MITC)")]
        MicrophoneInTheCanal = 8,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("CIC", "Completely In the Canal(CIC)")]
        CompletelyInTheCanal = 9,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MCIC", "Microphone Completely In the Canal (MCIC)")]
        MicrophoneCompletelyInTheCanal = 10,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("IIC", "Invisible In the Canal (IIC)")]
        InvisibleInTheCanal = 11,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("HBTE", "High Power Behind the Ear (HBTE)")]
        HighPowerBehindTheEar = 12,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("URIE", "Micro Receiver In The Ear (URIE)")]
        MicroReceiverInTheEar = 13,

        /// <summary>
        /// Values are not contiguous. Values 14–24, 26–28 and 48–62 have no member, so lookups by
        /// value find nothing for them.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("HDI", "Hybrid Device (HDI)")]
        HybridDeviceImage = 25,

        /// <summary>
        /// Declared after HybridDeviceImage but valued 63, so value-ordered listings place it after
        /// Pure_IIC (47) and before EarHook (64).
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("OTC", "Over The Counter (OTC)")]
        OverTheCounter = 63,

        /// <summary>
        /// BAHA (29) and OSIA (30) are the only Callano-tagged members. A GN request drops both,
        /// and a Callano request keeps them alongside every untagged member.
        /// </summary>
        [TargetOrganization(Organizations.Callano)]
        [BlePropertyInformation("BAHA", "Bone Anchored Hearing Aid (BAHA)")]
        BAHA = 29,

        [TargetOrganization(Organizations.Callano)]
        [BlePropertyInformation("OSIA", "Bone Anchored Hearing Aid (OSIA)")]
        OSIA = 30,
        /// <summary>
        /// From here on no member carries TargetOrganization, so each one is listed for GN, Callano
        /// and a null organization alike. Sorted by value, it comes directly after OSIA (30).
        /// </summary>
        [BlePropertyInformation("RIE", "Receiver in the Ear (RIE)")]
        RIE = 31,

        [BlePropertyInformation("SP", "Super Power (SP)")]
        SP = 32,

        [BlePropertyInformation("INE", "In the Ear Data (INE)")]
        InEData = 33,

        /// <summary>
        /// Abbreviations are case-sensitive exact strings: "PSO" maps only to Pure_Solo (34), and
        /// lowercase "pso" maps to nothing.
        /// </summary>
        [BlePropertyInformation("PSO", "Pure Solo")]
        Pure_Solo = 34,

        [BlePropertyInformation("P80", "Pure 80")]
        Pure_80 = 35,

        [BlePropertyInformation("P80R", "Pure 80R")]
        Pure_80R = 36,

        [BlePropertyInformation("PNO", "Pure Noah")]
        Pure_Noah = 37,

        [BlePropertyInformation("PGP", "Pure Go Pro")]
        Pure_Go_Pro = 38,

        /// <summary>
        /// Longer abbreviations are separate keys, not prefixes: "PGP80" (39) and "PGP80R" (40)
        /// each match only their own member, never "PGP" (38).
        /// </summary>
        [BlePropertyInformation("PGP80", "Pure Go Pro 80")]
        Pure_Go_Pro_80 = 39,

        [BlePropertyInformation("PGP80R", "Pure Go Pro 80R")]
        Pure_Go_Pro_80R = 40,

        [BlePropertyInformation("PC", "Pure C")]
        Pure_C = 41,

        [BlePropertyInformation("PC80", "Pure C 80")]
        Pure_C_80 = 42,

        [BlePropertyInformation("EQ", "Enzo Q")]
        Enzo_Q = 43,

        [BlePropertyInformation("EQR", "Enzo Q R")]
        Enzo_Q_R = 44,

        [BlePropertyInformation("OAQ", "Obrirex Ace Q")]
        Obrirex_Ace_Q = 45,

        [BlePropertyInformation("PCIC", "Pure CIC")]
        Pure_CIC = 46,

        [BlePropertyInformation("PIIC", "Pure IIC")]
        Pure_IIC = 47,
        /// <summary>
        /// EarHook (64) starts a run with no gaps up to RIEX (96), and in this run the abbreviation
        /// and display name are often the same string.
        /// </summary>
        [BlePropertyInformation("EarHook", "EarHook")]
        EarHook = 64,
        [BlePropertyInformation("EarMold", "EarMold")]
        EarMold = 65,
        [BlePropertyInformation("IteBTE", "IteBTE")]
        IteBTE = 66,
        [BlePropertyInformation("OpenComfortEarHook", "OpenComfortEarHook")]
        OpenComfortEarHook = 67,
        [BlePropertyInformation("OpenEarBud", "OpenEarBud")]
        OpenEarBud = 68,
        [BlePropertyInformation("OpenEarBudBTE", "OpenEarBudBTE")]
        OpenEarBudBTE = 69,
        [BlePropertyInformation("PegBehindTheEar", "PegBehindTheEar")]
        PegBehindTheEar = 70,
        [BlePropertyInformation("RICO", "RICO")]
        RICO = 71,
        [BlePropertyInformation("RonlyDemo", "RonlyDemo")]
        RonlyDemo = 72,

        [BlePropertyInformation("Hinge", "Hinge")]
        Hinge = 73,

        [BlePropertyInformation("TWS", "True Wireless Stereo (TWS)")]
        TWS = 74,

        [BlePropertyInformation("TwsCIC", "True Wireless Stereo Completely In the Canal")]
        TwsCIC = 75,

        [BlePropertyInformation("Ricston_A", "Ricston A")]
        Ricston_A = 76,

        [BlePropertyInformation("Ricston_B", "Ricston B")]
        Ricston_B = 77,

        /// <summary>
        /// The underscore in "Receiver12_5" is part of the abbreviation; only the display name uses
        /// "12.5".
        /// </summary>
        [BlePropertyInformation("Receiver12_5", "Receiver 12.5")]
        Receiver12_5 = 78,

        [BlePropertyInformation("Receiver15V2", "Receiver 15 V2")]
        Receiver15V2 = 79,

        [BlePropertyInformation("Receiver33", "Receiver 33")]
        Receiver33 = 80,

        [BlePropertyInformation("CragClassic", "Crag Classic")]
        CragClassic = 81,

        [BlePropertyInformation("CustomFit", "Custom Fit")]
        CustomFit = 82,

        [BlePropertyInformation("RITC", "Receiver In The Canal (RITC)")]
        RITC = 83,

        [BlePropertyInformation("TrueITC", "True In The Canal (TrueITC)")]
        TrueITC = 84,

        /// <summary>
        /// Unknown (85) is an ordinary member with abbreviation "UNK", not a fallback, so an
        /// abbreviation with no match still makes AbbreviationToEnum throw.
        /// </summary>
        [BlePropertyInformation("UNK", "Unknown")]
        Unknown = 85,

        [BlePropertyInformation("InputHook", "Input Hook")]
        InputHook = 86,

        [BlePropertyInformation("OpenEar", "OpenEar")]
        OpenEar = 87,

        /// <summary>
        /// "Rechargeable" is also a BatterySize abbreviation, but the lookups are kept per enum
        /// type, so the two never clash.
        /// </summary>
        [BlePropertyInformation("Rechargeable", "Rechargeable")]
        Rechargeable = 88,

        [BlePropertyInformation("BatterySliver", "BatterySliver")]
        BatterySliver = 89,

        [BlePropertyInformation("LTE", "LTE")]
        LTE = 90,

        [BlePropertyInformation("Phone", "Phone")]
        Phone = 91,

        [BlePropertyInformation("CROS", "CROS")]
        CROS = 92,

        [BlePropertyInformation("BimodalNucleus", "BimodalNucleus")]
        BimodalNucleus = 93,

        [BlePropertyInformation("BimodalKanso", "BimodalKanso")]
        BimodalKanso = 94,

        [BlePropertyInformation("HeadPhone", "HeadPhone")]
        HeadPhone = 95,

        /// <summary>
        /// RIEX (96) is the highest value. A byte with no member, such as 14 or 97, gets null from
        /// EnumToAbbreviation.
        /// </summary>
        [BlePropertyInformation("RIEX", "RIEX")]
        RIEX = 96
    }
}
