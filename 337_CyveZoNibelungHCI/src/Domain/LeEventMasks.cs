using System;

namespace CyveZo.Nibelung.HCI.Domain
{
    /// <summary>
    /// Flags enum over a 64-bit mask, so values combine with bitwise OR. Default is 0x1F, which
    /// equals the OR of the first five named events (0x01 through 0x10); it does not include the
    /// later bits from 0x20 up.
    /// </summary>
    [Flags]
    public enum LeEventMasks : ulong
    {
        /// <summary>
        /// None is zero, so testing a flag with HasFlag(None) is always true; use it only as the
        /// empty mask.
        /// </summary>
        None                                    = 0,

        /// <summary> Default Event Mask</summary>
        Default                                 = 0x000000000000001F,

        /// <summary> LE Event Mask Page 1. LE Connection Complete Event</summary>
        LEConnectionCompleteEvent               = 0x0000000000000001,

        /// <summary> LE Event Mask Page 1. LE Advertising Report Event</summary>
        LEAdvertisingReportEvent                = 0x0000000000000002,

        /// <summary> LE Event Mask Page 1. LE Connection Update Complete Event</summary>
        LEConnectionUpdateCompleteEvent         = 0x0000000000000004,

        /// <summary> LE Event Mask Page 1. LE Read Remote Used Features Complete Event</summary>
        LEReadRemoteUsedFeaturesCompleteEvent   = 0x0000000000000008,

        /// <summary> LE Event Mask Page 1. LE Long Term Key Request Event</summary>
        LELongTermKeyRequestEvent               = 0x0000000000000010,

        /// <summary> LE Event Mask Page 1. LE Remote Connection Parameter Request Event</summary>
        LERemoteConnectionParameterRequestEvent = 0x0000000000000020,

        /// <summary> LE Event Mask Page 1. LE Data Length Change Event</summary>
        LEDataLengthChangeEvent                 = 0x0000000000000040,

        /// <summary> LE Event Mask Page 1. LE Read Local P-256 Public Key Complete Event</summary>
        LEReadLocalP256PublicKeyCompleteEvent   = 0x0000000000000080,

        /// <summary> LE Event Mask Page 1. LE Generate DHKey Complete Event</summary>
        LEGenerateDHKeyCompleteEvent            = 0x0000000000000100,

        /// <summary> LE Event Mask Page 1. LE Enhanced Connection Complete Event</summary>
        LEEnhancedConnectionCompleteEvent       = 0x0000000000000200,

        /// <summary> LE Event Mask Page 1. LE Direct Advertising Report Event</summary>
        LEDirectAdvertisingReportEvent          = 0x0000000000000400,
    }
}
