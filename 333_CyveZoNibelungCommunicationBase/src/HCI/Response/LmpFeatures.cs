/*
 * Wraps an 8-byte LMP feature mask and exposes its bits as read-only properties: most are
 * single-bit booleans, and one is a 3-bit number. The internal constructor checks the array once
 * and stores it. Every property then indexes that array and masks it again on each read, so
 * nothing is decoded or cached up front. ToString shows the raw bytes in hex rather than the
 * decoded features.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// Bit mask index of features that are supported by the BR/EDR or
    /// LE Controller of the connected device.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LmpFeatures
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy, so any later change the caller makes to it
        /// shows up in every property.
        /// </summary>
        private readonly byte[] _lmpFeaturesMask;
        /// <summary>
        /// Single-bit masks for bits 0 to 7 of one byte. A property tests its bit by ANDing the
        /// byte with one of these and comparing the result with zero.
        /// </summary>
        const byte Bit0 = 0x01;
        const byte Bit1 = 0x02;
        const byte Bit2 = 0x04;
        const byte Bit3 = 0x08;
        const byte Bit4 = 0x10;
        const byte Bit5 = 0x20;
        const byte Bit6 = 0x40;
        const byte Bit7 = 0x80;

        /// <summary>
        /// Byte 0 is tested bit by bit from the lowest bit. For example, if mask[0] is 0x05,
        /// Packets3Slot (bit 0) and Encryption (bit 2) are true, and the other byte-0 properties
        /// are false.
        /// </summary>
        public bool Packets3Slot => (_lmpFeaturesMask[0] & Bit0) != 0;
        public bool Packets5Slot => (_lmpFeaturesMask[0] & Bit1) != 0;
        public bool Encryption => (_lmpFeaturesMask[0] & Bit2) != 0;
        public bool SlotOffet => (_lmpFeaturesMask[0] & Bit3) != 0;
        public bool TimingAccuracy => (_lmpFeaturesMask[0] & Bit4) != 0;
        public bool RoleSwitch => (_lmpFeaturesMask[0] & Bit5) != 0;
        public bool HoldMode => (_lmpFeaturesMask[0] & Bit6) != 0;
        public bool SniffMode => (_lmpFeaturesMask[0] & Bit7) != 0;

        //  Byte 1
        public bool ParkState => (_lmpFeaturesMask[1] & Bit0) != 0;
        public bool PowerControlRequests => (_lmpFeaturesMask[1] & Bit1) != 0;
        public bool ChannelQualityDrivenDataRate => (_lmpFeaturesMask[1] & Bit2) != 0;
        public bool ScoLink => (_lmpFeaturesMask[1] & Bit3) != 0;
        public bool Hv2Packets => (_lmpFeaturesMask[1] & Bit4) != 0;
        public bool Hv3Packets => (_lmpFeaturesMask[1] & Bit5) != 0;
        public bool ULawLogSynchronousData => (_lmpFeaturesMask[1] & Bit6) != 0;
        public bool ALawLogSynchronousData => (_lmpFeaturesMask[1] & Bit7) != 0;

        //  Byte 2
        public bool CvsdSynchronousData => (_lmpFeaturesMask[2] & Bit0) != 0;
        public bool PagingParameterNegotiation => (_lmpFeaturesMask[2] & Bit1) != 0;
        public bool PowerControl => (_lmpFeaturesMask[2] & Bit2) != 0;
        public bool TransparentSynchronousData => (_lmpFeaturesMask[2] & Bit3) != 0;
        /// <summary>
        /// Reads a 3-bit number from bits 4 to 6 of byte 2, not a flag. For example, byte 2 = 0x5A
        /// gives 0x5A &gt;&gt; 4 = 0x05, and 0x05 &amp; 0b111 = 5. Bit 7 of the same byte is read
        /// separately as BroadcastEncryption, which is false for 0x5A.
        /// </summary>
        public byte FlowControlLag => (byte)((_lmpFeaturesMask[2] >> 4) & 0b00000111);
        public bool BroadcastEncryption => (_lmpFeaturesMask[2] & Bit7) != 0;

        //  Byte 3
        public bool EnhancedDataRateACL2MbsMode => (_lmpFeaturesMask[3] & Bit1) != 0;
        public bool EnhancedDataRateACL3MbsMode => (_lmpFeaturesMask[3] & Bit2) != 0;
        public bool EnhancedInquiryScan => (_lmpFeaturesMask[3] & Bit3) != 0;
        public bool InterlacedInquiryScan => (_lmpFeaturesMask[3] & Bit4) != 0;
        public bool InterlacedPageScan => (_lmpFeaturesMask[3] & Bit5) != 0;
        public bool RSSIWithInquiryResults => (_lmpFeaturesMask[3] & Bit6) != 0;
        public bool ExtendedScoLink => (_lmpFeaturesMask[3] & Bit7) != 0;

        //  Byte 4
        public bool Ev4Packets => (_lmpFeaturesMask[4] & Bit0) != 0;
        public bool Ev5Packets => (_lmpFeaturesMask[4] & Bit1) != 0;
        public bool AfhCapableSlave => (_lmpFeaturesMask[4] & Bit3) != 0;
        public bool AfhClassificationSlave => (_lmpFeaturesMask[4] & Bit4) != 0;
        public bool BrEdrNotSupported => (_lmpFeaturesMask[4] & Bit5) != 0;
        public bool LESupported => (_lmpFeaturesMask[4] & Bit6) != 0;
        public bool Enhanced3SlotDataRateACLPackets => (_lmpFeaturesMask[4] & Bit7) != 0;

        //  Byte 5
        public bool Enhanced5SlotDataRateACLPackets => (_lmpFeaturesMask[5] & Bit0) != 0;
        public bool SniffSubrating => (_lmpFeaturesMask[5] & Bit1) != 0;
        public bool PauseEncryption => (_lmpFeaturesMask[5] & Bit2) != 0;
        public bool AfhCapableMaster => (_lmpFeaturesMask[5] & Bit3) != 0;
        public bool AfhClassificationMaster => (_lmpFeaturesMask[5] & Bit4) != 0;
        public bool EnhancedDataRateeSco2MbsMode => (_lmpFeaturesMask[5] & Bit5) != 0;
        public bool EnhancedDataRateeSco3MbsMode => (_lmpFeaturesMask[5] & Bit6) != 0;
        public bool Enhanced3SlotDataRateeScoPackets => (_lmpFeaturesMask[5] & Bit7) != 0;


        //  Byte 6
        public bool ExtendedInquiryResponse => (_lmpFeaturesMask[6] & Bit0) != 0;
        /// <summary>
        /// No property here reads bit 2 or bit 7 of byte 6.
        /// </summary>
        public bool SimultaneousLEAndBrEdrToSameDeviceCapable => (_lmpFeaturesMask[6] & Bit1) != 0;
        public bool SecureSimplePairing => (_lmpFeaturesMask[6] & Bit3) != 0;
        public bool EncapsulatedPdu => (_lmpFeaturesMask[6] & Bit4) != 0;
        public bool ErroneousDataReporting => (_lmpFeaturesMask[6] & Bit5) != 0;
        public bool NonFlushablePacketBoundaryFlag => (_lmpFeaturesMask[6] & Bit6) != 0;

        //  Byte 7
        public bool LinkSupervisionTimeoutChangedEvent => (_lmpFeaturesMask[7] & Bit0) != 0;
        /// <summary>
        /// Bits 3 to 6 of byte 7 are not read by any property, so only bits 0 to 2 and bit 7 are
        /// exposed.
        /// </summary>
        public bool InquiryTxPowerLevel => (_lmpFeaturesMask[7] & Bit1) != 0;
        public bool EnhancedPowerControl => (_lmpFeaturesMask[7] & Bit2) != 0;

        // The last bit of byte 7 indicates whether extended features are available
        public bool ExtendedFeatures => (_lmpFeaturesMask[7] & Bit7) != 0;

        /// <summary>
        /// Other code can create this class only from inside the same assembly. The two checks
        /// below ensure that the fixed indexes 0 to 7 in every property are in range.
        /// </summary>
        internal LmpFeatures(byte[] lmpFeaturesMask)
        {
            if (lmpFeaturesMask == null)
            {
                throw new ArgumentNullException(nameof(lmpFeaturesMask));
            }

            if (lmpFeaturesMask.Length != 8)
            {
                // An array of any length other than 8 is rejected here, including an empty array
                // or a longer buffer. This keeps every later index valid.
                throw new ArgumentException("lmpFeaturesMask must be 8 bytes long");
            }

            _lmpFeaturesMask = lmpFeaturesMask;
        }

        public override string ToString()
        {
            // Formats each byte as "0x" plus two uppercase hex digits, joined with ", ". For
            // example, bytes {0x01, 0xFF, …} give "LMP Features Mask: 0x01, 0xFF, …". There are
            // always eight entries, because the constructor requires that length.
            var converted = string.Join(", ", _lmpFeaturesMask.Select((a) => "0x" + a.ToString("X2")));
            return "LMP Features Mask: " + converted;
        }
    }
}
