/*
 * Parses the device's own ear-to-ear access information from an 8-byte block. Byte 0 packs a
 * compatibility range and a major version, byte 1 is the minor version, byte 2 holds the
 * rate-support flags, and the address comes from the block's tail. As in E2EAccessConfig, headset
 * mode and own device type are read only from version 2.1 on and otherwise stay NotApplicable.
 */
namespace CyveZo.Ratatosk.Core
{
    using System;
    using System.Linq;

    /// <summary>
    /// Ear-to-ear access information of a hearing instrument.
    /// </summary>
    public class E2EAccessInfo
    {
        public int CompatibilityRange { get; private init; }

        public int MajorVersion { get; private init; }

        public int MinorVersion { get; private init; }

        public E2EHeadsetModeSupport SupportsHeadsetMode { get; private init; }

        public bool Supports2Mbit { get; private init; }

        public bool Supports1Mbit { get; private init; }

        public E2EDeviceType OwnDeviceType { get; private init; }

        public long Address { get; private init; }

        public override string ToString()
        {
            return string.Format(
                "CompRange={0}; Version={1}.{2}; HeadsetMode={3}; 2Mbit={4}; 1Mbit={5}; OwnDeviceType={6}; Addr=0x{7:X8}",
                CompatibilityRange,
                MajorVersion,
                MinorVersion,
                SupportsHeadsetMode,
                Supports2Mbit,
                Supports1Mbit,
                OwnDeviceType,
                Address);
        }

        internal static E2EAccessInfo Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            if (data.Length < 8)
            {
                throw new ArgumentException(string.Format("Needed 8 bytes to parse. Received {0}", data.Length));
            }

            // The top two bits of byte 0 give a range of 0 to 3 and the low six bits give a major
            // version of 0 to 63; for example 0x82 gives range 2 and major 2.
            byte compatibilityRange = (byte)(data[0] >> 6);
            byte majorVersion = (byte)(data[0] & 63);
            byte minorVersion = data[1];
            E2EHeadsetModeSupport headsetMode = E2EHeadsetModeSupport.NotApplicable;
            // Bits 1 and 0 of byte 2 are independent flags, so 0x03 sets both and 0x00 neither;
            // bit 2 of the same byte is the headset-mode flag read below.
            bool supports2Mbit = ((data[2] >> 1) & 1) == 1;
            bool supports1Mbit = (data[2] & 1) == 1;
            E2EDeviceType ownDeviceType = E2EDeviceType.NotApplicable;
            // Same big-endian read of the last four bytes as in E2EAccessConfig; for an 8-byte
            // block that is offsets 4 to 7.
            uint address = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);

            // The major version checked here is the six-bit value, so the compatibility bits in
            // byte 0 do not affect the comparison.
            if (IsSameOrGreaterVersion(2, 1, majorVersion, minorVersion))
            {
                headsetMode = (E2EHeadsetModeSupport)((data[2] >> 2) & 1);
                ownDeviceType = (E2EDeviceType)(data[3] & 3);
            }

            return new E2EAccessInfo
                       {
                           CompatibilityRange = compatibilityRange,
                           MajorVersion = majorVersion,
                           MinorVersion = minorVersion,
                           SupportsHeadsetMode = headsetMode,
                           Supports2Mbit = supports2Mbit,
                           Supports1Mbit = supports1Mbit,
                           OwnDeviceType = ownDeviceType,
                           Address = address
                       };
        }

        /// <summary>
        /// Same rule as in E2EAccessConfig: the minor version counts only when the majors are
        /// equal.
        /// </summary>
        private static bool IsSameOrGreaterVersion(int baselineMajor, int baselineMinor, int proposedMajor, int proposedMinor)
        {
            if (proposedMajor > baselineMajor)
            {
                return true;
            }

            if (proposedMajor == baselineMajor && proposedMinor >= baselineMinor)
            {
                return true;
            }

            return false;
        }
    }
}
