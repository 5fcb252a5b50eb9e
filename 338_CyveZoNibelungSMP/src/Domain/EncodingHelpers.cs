/*
 * Converts between the one-byte bit fields carried in SMP pairing packets and the library's flag
 * enums, and builds the byte payloads for the master identification and identity address commands.
 * DecodeAuthReq and EncodeAuthReq mirror each other: bits 0 and 1 form a two-bit bonding value
 * that picks one of three enum members, and each higher bit maps to its own flag.
 * DecodeKeyDistFormat and EncodeKeyDistFormat do the same for the key distribution byte, with one
 * flag per bit. The two payload builders reject null input and leave the byte layout to
 * StructPack.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.SMP.Domain
{
    internal static class EncodingHelpers
    {
        /// <summary>
        /// Reads the auth-requirements byte into flags. Bits 0 and 1 are read together as a number
        /// from 0 to 3, so at most one bonding member can come from them, and 0 leaves None.
        /// Example: 0x2E has bits 1, 2, 3 and 5 set, which gives bonding value 2, so the result is
        /// ReservedBondingType01 | RequestMitm | RequestLeSecurePairing | Reserved01.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static NibelungSecurityCapabilities DecodeAuthReq(this byte authReq)
        {
            NibelungSecurityCapabilities bonding =
                NibelungSecurityCapabilities.None;

            // Masking with 3 keeps only bits 0 and 1. The value-1 check below repeats the same
            // mask and gives the same answer.
            int bondingValue = (authReq & 3);

            if ((authReq & 3) == 1)
            {
                bonding = NibelungSecurityCapabilities.RequestBonding;
            }

            if (bondingValue == 2)
            {
                bonding = NibelungSecurityCapabilities.ReservedBondingType01;
            }

            if (bondingValue == 3)
            {
                bonding = NibelungSecurityCapabilities.ReservedBondingType02;
            }

            // Bits 2 to 7 are independent flags and are ORed onto the bonding value, so 0x0D
            // decodes to RequestBonding | RequestMitm | RequestLeSecurePairing.
            var authReq4 = (authReq & 4) == 4;
            if (authReq4)
            {
                bonding |= NibelungSecurityCapabilities.RequestMitm;
            }

            var authReq8 = (authReq & 8) == 8;
            if (authReq8)
            {
                bonding |= NibelungSecurityCapabilities.RequestLeSecurePairing;
            }

            var authReq16 = (authReq & 16) == 16;
            if (authReq16)
            {
                bonding |= NibelungSecurityCapabilities.RequestKeypress;
            }

            var authReq32 = (authReq & 32) == 32;
            if (authReq32)
            {
                bonding |= NibelungSecurityCapabilities.Reserved01;
            }

            var authReq64 = (authReq & 64) == 64;
            if (authReq64)
            {
                bonding |= NibelungSecurityCapabilities.Reserved02;
            }

            var authReq128 = (authReq & 128) == 128;
            if (authReq128)
            {
                bonding |= NibelungSecurityCapabilities.Reserved03;
            }

            return bonding;
        }

        /// <summary>
        /// Turns the flags back into the auth-requirements byte, writing each flag to the bit that
        /// DecodeAuthReq reads it from.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte EncodeAuthReq(this NibelungSecurityCapabilities capabilities)
        {
            byte authReq = 0;

            // The bonding members are assigned with = rather than ORed, so they fill bits 0 and 1
            // as a single value. If several are present, the last match wins: RequestBonding with
            // ReservedBondingType02 gives 3. These steps must stay before the |= steps, because an
            // assignment would wipe bits that were already ORed in.
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestBonding))
            {
                authReq = 1;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.ReservedBondingType01))
            {
                authReq = 2;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.ReservedBondingType02))
            {
                authReq = 3;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestMitm))
            {
                authReq |= 4;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing))
            {
                authReq |= 8;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.RequestKeypress))
            {
                authReq |= 16;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.Reserved01))
            {
                authReq |= 32;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.Reserved02))
            {
                authReq |= 64;
            }
            if (capabilities.HasFlag(NibelungSecurityCapabilities.Reserved03))
            {
                authReq |= 128;
            }

            return authReq;
        }

        /// <summary>
        /// Bits 0 to 3 are the defined key kinds; every other bit decodes to a Reserved flag so
        /// it is not lost.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static LeKeyDistributionFormats DecodeKeyDistFormat(byte keyFormat)
        {
            var kd = LeKeyDistributionFormats.None;

            // Each bit is tested on its own, so every byte value from 0 to 255 decodes with no bit
            // dropped. For example, 0x11 gives EncKey | Reserved00.
            if ((keyFormat & 1) == 1)
            {
                kd = LeKeyDistributionFormats.EncKey;
            }

            if ((keyFormat & 2) == 2)
            {
                kd |= LeKeyDistributionFormats.IdKey;
            }

            if ((keyFormat & 4) == 4)
            {
                kd |= LeKeyDistributionFormats.Sign;
            }

            if ((keyFormat & 8) == 8)
            {
                kd |= LeKeyDistributionFormats.LinkKey;
            }

            if ((keyFormat & 16) == 16)
            {
                kd |= LeKeyDistributionFormats.Reserved00;
            }

            if ((keyFormat & 32) == 32)
            {
                kd |= LeKeyDistributionFormats.Reserved01;
            }

            if ((keyFormat & 64) == 64)
            {
                kd |= LeKeyDistributionFormats.Reserved02;
            }

            if ((keyFormat & 128) == 128)
            {
                kd |= LeKeyDistributionFormats.Reserved03;
            }

            return kd;
        }

        /// <summary>
        /// Writes each key distribution flag to the same bit that DecodeKeyDistFormat reads it
        /// from, building the byte up one bit at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte EncodeKeyDistFormat(this LeKeyDistributionFormats keyFormats)
        {
            // Example: EncKey | LinkKey encodes to 1 | 8 = 0x09.
            byte kd = 0;

            if (keyFormats.HasFlag(LeKeyDistributionFormats.EncKey))
            {
                kd = 1;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.IdKey))
            {
                kd |= 2;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.Sign))
            {
                kd |= 4;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.LinkKey))
            {
                kd |= 8;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.Reserved00))
            {
                kd |= 16;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.Reserved01))
            {
                kd |= 32;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.Reserved02))
            {
                kd |= 64;
            }

            if (keyFormats.HasFlag(LeKeyDistributionFormats.Reserved03))
            {
                kd |= 128;
            }

            return kd;
        }

        /// <summary>
        /// Builds the master identification payload from Ediv followed by Rand, packed in that
        /// order by StructPack with the format "Hb". A null identity throws ArgumentNullException
        /// before anything is packed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] EncodeMasterIdentification(ConnectedDeviceIdentity cdi)
        {
            if (cdi == null)
            {
                throw new ArgumentNullException(nameof(cdi));
            }

            return StructPack.Pack("Hb", new object[] { cdi.Ediv, cdi.Rand });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] EncodeIdentityAddressInformation(global::Nibelung.Domain.Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // The type byte is 0x00 for a public address and 0x01 for any other address.
            byte addrType = (byte)(address.IsPublicAddress ? 0x00 : 0x01);

            // The address bytes follow the type byte in the reverse of the order ToByteArray
            // returns them. ToByteArray is called through the AddressWithoutType cast.
            return StructPack.Pack("Bb", new object[] { addrType, ((global::Nibelung.Domain.AddressWithoutType)address).ToByteArray().Reverse().ToArray() });
        }
    }
}
