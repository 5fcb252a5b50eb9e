/*
 * Fixed limits for connection oriented channels; the SDU maximum and the credit maximum both equal
 * 65535.
 */
using System;

namespace Nibelung.CPD.Device.COC
{
    public static class CoCConsts
    {
        public const UInt16 MinSduSize = 23;

        public const UInt16 MaxSduSize = UInt16.MaxValue;

        public const UInt16 MaxAllowedCredits = 0xFFFF;
    }
}
