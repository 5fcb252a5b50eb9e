/*
 * Parses the ear-to-ear access configuration from an 8-byte block into an immutable object.
 * Deserialize reads the version, bit rate and peer address, and reads the headset-mode and peer
 * device-type fields only from version 2.1 on, leaving them NotApplicable otherwise. ToString
 * renders all fields on one line.
 */
namespace CyveZo.Ratatosk.Core
{
    using System;
    using System.Linq;

    /// <summary>
    /// Ear-to-ear access configuration of a hearing instrument.
    /// </summary>
    public class E2EAccessConfig
    {
        public int MajorVersion { get; private init; }

        public int MinorVersion { get; private init; }

        public E2EHeadsetModeSupport SupportsHeadsetMode { get; private init; }

        public E2EBitRate BitRate { get; private init; }

        public E2EDeviceType OtherDeviceType { get; private init; }

        public long OtherAddress { get; private init; }

        public override string ToString()
        {
            return string.Format(
                "Version={0}.{1}; HeadsetMode={2}; BitRate={3}; OtherDevType={4}; OtherAddr=0x{5:X8}",
                MajorVersion,
                MinorVersion,
                SupportsHeadsetMode,
                BitRate,
                OtherDeviceType,
                OtherAddress);
        }

        internal static E2EAccessConfig Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            if (data.Length < 8)
            {
                // Shorter input is rejected; longer input passes, and the address is then read
                // from the last four bytes of the whole array.
                throw new ArgumentException(string.Format("Needed 8 bytes to parse. Received {0}", data.Length));
            }

            byte majorVersion = data[0];
            byte minorVersion = data[1];
            E2EHeadsetModeSupport headsetMode = E2EHeadsetModeSupport.NotApplicable;
            // The low two bits of byte 2 give values 0 to 3, so None is never produced here; for
            // example 0x06 masks to 2, TwoMbps.
            E2EBitRate bitRate = (E2EBitRate)(data[2] & 3);
            E2EDeviceType otherDeviceType = E2EDeviceType.NotApplicable;
            // Reversing the array and reading four bytes yields the last four bytes as a
            // big-endian value on little-endian hosts; bytes 12 34 56 78 at offsets 4 to 7 give
            // 0x12345678.
            uint otherAddress = BitConverter.ToUInt32(data.Reverse().ToArray(), 0);

            // Version 2.0 keeps both fields NotApplicable, while 2.1, 2.5 or 3.0 read them.
            if (IsSameOrGreaterVersion(2, 1, majorVersion, minorVersion))
            {
                headsetMode = (E2EHeadsetModeSupport)((data[2] >> 2) & 1);
                otherDeviceType = (E2EDeviceType)(data[3] & 3);
            }

            return new E2EAccessConfig
                       {
                           MajorVersion = majorVersion,
                           MinorVersion = minorVersion,
                           SupportsHeadsetMode = headsetMode,
                           BitRate = bitRate,
                           OtherDeviceType = otherDeviceType,
                           OtherAddress = otherAddress
                       };
        }

        /// <summary>
        /// Compares the major version first and the minor version only for equal majors: against
        /// baseline 2.1, version 1.9 is false, 2.0 false, 2.1 true and 3.0 true.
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

        /// <summary>
        /// Values 0 to 3 match the two-bit field read by Deserialize; None lies outside that range.
        /// </summary>
        public enum E2EBitRate
        {
            Invalid0 = 0,
            OneMbps = 1,
            TwoMbps = 2,
            Invalid3 = 3,
            None = 4,
        }
    }
}
