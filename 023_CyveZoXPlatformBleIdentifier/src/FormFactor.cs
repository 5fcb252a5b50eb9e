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

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("PBTE", "Power Behind the Ear (PBTE)")]
        PowerBehindTheEar = 1,

        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("MBTE", "Mini Behind the Ear (MBTE)")]
        MiniBehindTheEar = 2,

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
        /// Values are not contiguous. Values 14–24, 26–28 and 31–62 have no member, so lookups by
        /// value find nothing for them.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("HDI", "Hybrid Device (HDI)")]
        HybridDeviceImage = 25,

        /// <summary>
        /// At 63, this is the highest value in the enum, so it comes last in any list built from
        /// Enum.GetValues.
        /// </summary>
        [TargetOrganization(Organizations.GN)]
        [BlePropertyInformation("OTC", "Over The Counter (OTC)")]
        OverTheCounter = 63,

        /// <summary>
        /// Declared after 63, but listings from Enum.GetValues follow numeric order, so BAHA and
        /// OSIA come between HybridDeviceImage and OverTheCounter.
        /// </summary>
        [TargetOrganization(Organizations.Callano)]
        [BlePropertyInformation("BAHA", "Bone Anchored Hearing Aid (BAHA)")]
        BAHA = 29,

        /// <summary>
        /// Shares the "Bone Anchored Hearing Aid" wording with BAHA. Only the abbreviation and the
        /// bracketed suffix tell the two apart.
        /// </summary>
        [TargetOrganization(Organizations.Callano)]
        [BlePropertyInformation("OSIA", "Bone Anchored Hearing Aid (OSIA)")]
        OSIA = 30
    }
}
