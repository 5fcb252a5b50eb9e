/*
 * Security option bits as an int flag set, e.g. RequestBonding | RequestMitm is 0x09; reserved
 * bits sit between the named ones.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.SMP {
    [Flags]
    public enum NibelungSecurityCapabilities
    {
        None         = 0x00000000,
        RequestBonding = 0x00000001,
        ReservedBondingType01 = 0x00000002,
        ReservedBondingType02 = 0x00000004,
        RequestMitm    = 0x00000008,
        RequestLeSecurePairing = 0x00000010,
        RequestKeypress        = 0x00000020,
        Reserved01             = 0x00000040,
        Reserved02             = 0x00000080,
        Reserved03             = 0x00000100,
        LastReceivedPasscodeExchange = 0x00000200
    }
}
