using CyveZo.XPlatform.BleIdentifier.Attributes;
using CyveZo.XPlatform.BleIdentifier.Organization;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The battery size of a device.
    /// </summary>
    public enum BatterySize : byte
    {
        /// <summary>
        /// Abbreviations are compared as text, so the code must match exactly, for example "10A".
        /// </summary>
        [BlePropertyInformation("13", "Size 13")]
        Size13 = 0,

        [BlePropertyInformation("312", "Size 312")]
        Size312 = 1,

        [BlePropertyInformation("10A", "Size 10A")]
        Size10A = 2,

        [BlePropertyInformation("675", "Size 675")]
        Size675 = 3,

        [BlePropertyInformation("45", "Size 45")]
        Size45 = 4,

        /// <summary>
        /// Listed only when Callano or no organization is requested. Values 5 and 6 are unused. The
        /// lowercase "ctm" must match exactly.
        /// </summary>
        [TargetOrganization(Organizations.Callano)]
        [BlePropertyInformation("ctm", "Custom")]
        Custom = 7,

        [BlePropertyInformation("Rechargeable", "Rechargeable")]
        Rechargeable = 8,

        [BlePropertyInformation("None", "None")]
        None = 9,

        [BlePropertyInformation("RB13", "Rechargeable Battery 13")]
        RB13 = 10,

        [BlePropertyInformation("KIT", "Kit")]
        KIT = 11,

        [BlePropertyInformation("Orange", "Orange")]
        Orange = 12,

        [BlePropertyInformation("P75", "Pega 75")]
        Pega75 = 13,

        [BlePropertyInformation("Al4036", "Al4036")]
        Al4036 = 14,

        [BlePropertyInformation("Al3008", "Al3008")]
        Al3008 = 15
    }
}
