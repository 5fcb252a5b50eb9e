using System;
using System.Linq;

using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    /// <summary>
    /// Calibration trims for the wireless link, each held as a 16-bit word in a private buffer and
    /// copied into the layout item by UpdateLayoutData after every change.
    /// </summary>
    public class MICalibrationDataLayoutItem : FixedSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "MICalibrationData";

        private const int InitialLayoutAddress = 0;
        private const int MaxDataOffsetInBytes = 32;
        private const bool NoCrc = true;

        private const int NumOfHeaderBytesReserved = 4;

        private const int offset_MiCalVRef_B = 0;
        private const int size_MiCalVRef_B = 2;

        private const int offset_MiCalVDig_B = offset_MiCalVRef_B + size_MiCalVRef_B;
        private const int size_MiCalVDig_B = 2;

        private const int offset_MiCalTxAnt_B = offset_MiCalVDig_B + size_MiCalVDig_B;
        private const int size_MiCalTxAnt_B = 2;

        private const int offset_MiCalRxAnt_B = offset_MiCalTxAnt_B + size_MiCalTxAnt_B;
        private const int size_MiCalRxAnt_B = 2;

        private const int offset_MiCalRxLnaIf_B = offset_MiCalRxAnt_B + size_MiCalRxAnt_B;
        private const int size_MiCalRxLnaIf_B = 2;
        private const int sizeOfMiCalData_B = offset_MiCalRxLnaIf_B + size_MiCalRxLnaIf_B;

        /// <summary>
        /// 4 reserved header bytes plus five 2-byte words, so the item is 14 bytes while the data
        /// block is 10.
        /// </summary>
        private const int LayoutItemSizeInBytes = NumOfHeaderBytesReserved + sizeOfMiCalData_B;

        /// <summary>
        /// Starts all zero, so a getter read before its setter runs returns 0.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat<byte>(0, sizeOfMiCalData_B).ToArray();

        private bool _endianSwapOnWordBoundary;

        private int _layoutItemDataOffsetInBytes;

        public MICalibrationDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // Each setter runs UpdateLayoutData, so the layout bytes already match these defaults
            // once the constructor returns.
            MICalVRefTrim = 10;
            MICalVDigTrim = 4; // Adjust for 1.4V
            MICalTxAntCapTrim = 67; // Adjust for 10.186 pF
            // Always 3 below the Tx default, giving 64; changing the Tx default later does not
            // move this value.
            MICalRxAntCapTrim = (ushort)(MICalTxAntCapTrim - 3);
            MICalRxLnaIfFreqTrim = 47; // Adjust for 177.2 MHz    
        }

        /// <summary>
        /// Copies the buffer, optionally swaps the bytes in each word, zero-fills the offset area
        /// and writes the data after it; the private buffer itself is never swapped.
        /// </summary>
        internal void UpdateLayoutData()
        {

            if (_layoutItemData != null)
            {
                var layoutData = ExArray.GetRange(_layoutItemData, 0, _layoutItemData.Length);

                if (_endianSwapOnWordBoundary)
                {
                    // Swaps byte pairs 0/1, 2/3 and so on; with an even data length no byte is
                    // left over.
                    for (int ix = 0; ix < (layoutData.Length / 2); ix++)
                    {
                        ExArray.Swap(layoutData, 2 * ix, 2 * ix + 1);
                    }
                }
                // Set offset
                var padding = Enumerable.Repeat<byte>(0, _layoutItemDataOffsetInBytes).ToArray();
                // Zero-fills the bytes before the data; with offset 0 the array is empty and
                // nothing is cleared.
                SetRange(0, padding);
                // The item keeps its fixed size, so data past its end is cut off.
                int room = RawContent.Count - _layoutItemDataOffsetInBytes;
                if (layoutData.Length > room)
                    layoutData = ExArray.GetRange(layoutData, 0, room);
                SetRange(_layoutItemDataOffsetInBytes, layoutData);
            }
        }

        /// <summary>
        /// Moves the data inside the layout; once the offset passes 4, the end of the 10 data bytes
        /// is cut off at the 14-byte item size.
        /// </summary>
        public int LayoutItemDataOffsetInBytes
        {
            get
            {
                return _layoutItemDataOffsetInBytes;
            }
            set
            {
                // Accepts 0 to 32 inclusive; any other value throws and leaves the old offset and
                // layout in place.
                if (value >= 0 && value <= MaxDataOffsetInBytes)
                {
                    _layoutItemDataOffsetInBytes = value;
                    UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "LayoutItemDataOffsetInInBytes out of range: [0; 32]");
                }
            }
        }

        /// <summary>
        /// Changing this rewrites the layout at once, so the order of setting this and the offset
        /// does not matter.
        /// </summary>
        public bool EndianSwapOnWordBoundary
        {
            get
            {
                return _endianSwapOnWordBoundary;
            }
            set
            {
                _endianSwapOnWordBoundary = value;
                UpdateLayoutData();
            }
        }

        // 6:3  Trim to 1.2V - default 1.20 V (0000) - datasheet table 12.18   value range is 0 to 15 (0x0F)
        public ushort MICalVRefTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalVRef_B);
            }
            set
            {
                // Only the upper bound is checked; a ushort cannot be negative.
                if (value > 15)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalVRefTrim out of range...");
                }
                _layoutItemData.Set16(offset_MiCalVRef_B, value);
                UpdateLayoutData();
            }
        }

        public ushort MICalVDigTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalVDig_B);
            }
            set
            {
                // 8:6  Trim to 1.4V - default 1.40 V (100) - datasheet table 12.19  value range is 0 to 7 (0x07)
                if (value > 0x07)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalVDigTrim out of range...");
                }
                _layoutItemData.Set16(offset_MiCalVDig_B, value);
                UpdateLayoutData();
            }
        }

        // TX Pre-amp capacitance (cap) trim word range is 0 to 255 
        // For Cap Range of 4.8 pF (img = -58 dB) to 11.8 pF (img = -50 dB)
        // - The default is 10.186 pF , img = -52.9 dB
        // Set Cap to what image you want.
        public ushort MICalTxAntCapTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalTxAnt_B);
            }
            set
            {
                //  value range is 0 to 255 (0xFF)
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalTxAntCapTrim out of range...");
                }
                _layoutItemData.Set16(offset_MiCalTxAnt_B, value);
                UpdateLayoutData();
            }
        }

        // RX Pre-amp capacitance (cap) trim word range is 0 to 255 
        // For Cap Range of 4.8 pF to 11.8 pF
        // - The default is 7.186 pF
        // Set Cap to what gain you want.
        public ushort MICalRxAntCapTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalRxAnt_B);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalRxAntCapTrim out of range...");
                }
                _layoutItemData.Set16(offset_MiCalRxAnt_B, value);
                UpdateLayoutData();
            }
        }

        // RX LNA IF Frequency Trim  value valud range is 16 to 63
        public ushort MICalRxLnaIfFreqTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalRxLnaIf_B);
            }
            set
            {
                // Rejects values above 63 only, so 0 to 15 are accepted even though the comment
                // above gives 16 as the lower limit.
                if (value > 0x3F)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalRxLnaIfFreqTrim out of range...");
                }
                _layoutItemData.Set16(offset_MiCalRxLnaIf_B, (short)value);
                UpdateLayoutData();
            }
        }
    }
}
