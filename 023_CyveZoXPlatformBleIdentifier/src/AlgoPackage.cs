/*
 * Lists the algorithm packages a device can report, as a byte-backed enum. Each member carries its
 * short BLE abbreviation and a display name through BlePropertyInformation. BlePropertyHandler
 * reads these attributes by reflection into lookup tables, so every member needs one, and
 * abbreviations are matched as exact, case-sensitive strings. No member carries
 * TargetOrganization, so all of them are listed for any organization.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The algorithm package of a device.
    /// </summary>
    public enum AlgoPackage : byte
    {
        /// <summary>
        /// Value 0 is also default(AlgoPackage), so an AlgoPackage that was never assigned reads as
        /// Palpatine6 rather than None.
        /// </summary>
        [BlePropertyInformation("P6", "Palpatine6")]
        Palpatine6 = 0,

        [BlePropertyInformation("D1", "Dooku1")]
        Dooku1 = 1,

        [BlePropertyInformation("D2", "Dooku2")]
        Dooku2 = 2,

        [BlePropertyInformation("M1", "Mystique1")]
        Mystique1 = 3,

        [BlePropertyInformation("D3", "Dooku3")]
        Dooku3 = 4,

        [BlePropertyInformation("F5", "Farlander5")]
        Farlander5 = 5,

        [BlePropertyInformation("G1", "Grievous1")]
        Grievous1 = 6,

        /// <summary>
        /// Declared in the middle of the list, but Enum.GetValues sorts by value, so None (255)
        /// comes after AP2 (23) in every listing built from it.
        /// </summary>
        [BlePropertyInformation("N", "None")]
        None = 255,

        [BlePropertyInformation("Genie", "Genie")]
        Genie = 7,

        [BlePropertyInformation("VAD", "Voice Activity Detection (VAD)")]
        VAD = 8,

        [BlePropertyInformation("Zolo", "Zolo")]
        Zolo = 9,

        [BlePropertyInformation("M", "M")]
        M = 10,

        [BlePropertyInformation("Y", "Y")]
        Y = 11,

        [BlePropertyInformation("TwentyEight", "Twenty Eight")]
        TwentyEight = 12,

        [BlePropertyInformation("Ansi", "Ansi")]
        Ansi = 13,

        [BlePropertyInformation("AnsiX", "Ansi Extended")]
        AnsiExtended = 14,

        [BlePropertyInformation("Pearl", "Pearl")]
        Pearl = 15,

        [BlePropertyInformation("Darwin", "Darwin")]
        Darwin = 16,

        [BlePropertyInformation("Vigo130", "Vigo 130")]
        Vigo130 = 17,

        [BlePropertyInformation("Saphir", "Saphir")]
        Saphir = 18,

        [BlePropertyInformation("NewAlgo", "New Algorithm")]
        NewAlgo = 19,

        [BlePropertyInformation("B5", "Bass5")]
        Bass5 = 20,

        [BlePropertyInformation("CMV", "Custom Monaural Volume")]
        CustomMonauralVolume = 21,

        [BlePropertyInformation("AP1", "Algo Package 1")]
        AP1 = 22,

        [BlePropertyInformation("AP2", "Algo Package 2")]
        AP2 = 23
    }
}
