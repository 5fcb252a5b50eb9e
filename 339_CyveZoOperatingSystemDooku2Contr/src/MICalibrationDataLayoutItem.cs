/*
 * Keeps five calibration trims in a ten-byte buffer and mirrors that buffer into the item's raw
 * content after every change. Each trim setter checks its range, writes a 16-bit value into the
 * buffer and calls UpdateLayoutData. That method can swap the bytes of every word, zeroes the
 * bytes before the chosen data offset, and copies the data after them, cut at the end of the raw
 * content. The offset and the swap flag trigger the same copy, so the raw content follows the
 * buffer, offset and flag together.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Obsolete("Deprecated, use MiCoilCalibrationDataLayoutItem class instead")]
        public class MICalibrationDataLayoutItem : FixedSizeLayoutItem
    {
        #region Layout definition

        private const string LayoutItemDisplayName = "MICalibrationData";
        private const int InitialLayoutAddress = 0;
        private const int MaxDataOffsetInBytes = 32;
        private const bool NoCrc = true;

        private const int NumOfHeaderBytesReserved = 4;

        private const int offset_MiCalVRef_B = 0;
        private const int size_MiCalVRef_B = 2;

        private const int offset_MiCalVDig_B = 2;
        private const int size_MiCalVDig_B = 2;

        private const int offset_MiCalTxAnt_B = 4;
        private const int size_MiCalTxAnt_B = 2;

        private const int offset_MiCalRxAnt_B = 6;
        private const int size_MiCalRxAnt_B = 2;

        private const int offset_MiCalRxLnaIf_B = 8;
        private const int size_MiCalRxLnaIf_B = 2;

        private const int sizeOfMiCalData_B = size_MiCalVRef_B + size_MiCalVDig_B + size_MiCalTxAnt_B + size_MiCalRxAnt_B +
                                              size_MiCalRxLnaIf_B; // = 10

        private const int LayoutItemSizeInBytes = 14;

        #endregion

        private bool _endianSwapOnWordBoundary;
        /// <summary>
        /// The trims are stored in the order VRef, VDig, TxAnt, RxAnt and RxLnaIf at offsets 0, 2,
        /// 4, 6 and 8. The raw content is built only from this buffer.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat((byte)0, sizeOfMiCalData_B).ToArray();

        private int _layoutItemDataOffsetInBytes;

        public MICalibrationDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // sizeOfMiCalData_B is 10, so VRef starts at 10, inside its 0..15 range, and Rx
            // follows Tx as 67 - 3 = 64. Each assignment runs its setter, so both the range check
            // and the raw-content update apply.
            MICalVRefTrim = sizeOfMiCalData_B; //value found in the prototype ini-file.
            MICalVDigTrim = 4; //value found in the prototype ini-file.
            MICalTxAntCapTrim = 67; //value found in the prototype ini-file.
            MICalRxAntCapTrim = (ushort)(MICalTxAntCapTrim - 3); //value found in the prototype ini-file.
            MICalRxLnaIfFreqTrim = 47; //value found in the prototype ini-file.
        }

        internal void UpdateLayoutData()
        {
            if (_layoutItemData != null)
            {
                var reorderedBytes = _layoutItemData.GetRange(0, _layoutItemData.Length);

                // With the flag set, the two bytes of every word trade places, five swaps for ten
                // bytes: positions 0,1 become 1,0, then 2,3 become 3,2, and so on.
                if (_endianSwapOnWordBoundary)
                {
                    for (var i = 0; i < (reorderedBytes.Length / 2); i++)
                        reorderedBytes.Swap(2 * i, 2 * i + 1);
                }

                // The bytes before the offset are cleared on every update, so the area ahead of
                // the data is always zero.
                var reservedBytes = Enumerable.Repeat<byte>(0, _layoutItemDataOffsetInBytes).ToArray();
                SetRange(0, reservedBytes);
                // This is the room left after the offset. With 14 bytes of raw content and offset
                // 8, room is 6, so only VRef, VDig and TxAnt are written.
                var room = RawContent.Count - _layoutItemDataOffsetInBytes;
                if (reorderedBytes.Length > room)
                    reorderedBytes = reorderedBytes.GetRange(0, room);
                SetRange(_layoutItemDataOffsetInBytes, reorderedBytes);
            }
        }

        public int LayoutItemDataOffsetInBytes
        {
            get { return _layoutItemDataOffsetInBytes; }
            set
            {
                // The limit is 32. However, with any offset above 4 the end of the ten data bytes
                // is cut off at the fourteen-byte item size.
                if (value >= 0 && value <= MaxDataOffsetInBytes)
                {
                    _layoutItemDataOffsetInBytes = value;
                    UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        "LayoutItemDataOffsetInInBytes out of range: [0; 32]");
                }
            }
        }

        public bool EndianSwapOnWordBoundary
        {
            get { return _endianSwapOnWordBoundary; }
            set
            {
                _endianSwapOnWordBoundary = value;
                UpdateLayoutData();
            }
        }

        public UInt16 MICalVRefTrim
        {
            // The 16-bit word is read from the buffer and cast back; every allowed value is at
            // most 0xFF, so the cast returns the same number.
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCalVRef_B); }
            set
            {
                // Allowed range is 0..15. A rejected value leaves both the buffer and the raw
                // content unchanged.
                if (value > 0xF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICalVRefTrim out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCalVRef_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICalVDigTrim
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCalVDig_B); }
            set
            {
                // Allowed range is 0..7.
                if (value > 0x7)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICalVDigTrim out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCalVDig_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICalTxAntCapTrim
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCalTxAnt_B); }
            set
            {
                // Allowed range is 0..255, the same as for MICalRxAntCapTrim.
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICalTxAntCapTrim out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCalTxAnt_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICalRxAntCapTrim
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCalRxAnt_B); }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICalRxAntCapTrim out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCalRxAnt_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICalRxLnaIfFreqTrim
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCalRxLnaIf_B); }
            set
            {
                // Allowed range is 0..63. The cast to Int16 for the write keeps the number as it
                // is.
                if (value > 0x3F)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICalRxLnaIfFreqTrim out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCalRxLnaIf_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }
    }
}
