/*
 * Keeps ten 16-bit configuration fields in a private 20-byte buffer and copies them into the
 * content of a fixed-size layout item whenever anything changes. Each property setter checks its
 * range, writes its word into the buffer with Set16, then calls UpdateLayoutData. UpdateLayoutData
 * copies the buffer, can swap the bytes inside each word, zero-fills the bytes before the data
 * offset, and writes the data after them, cut to the item's size. The constructor sets the
 * defaults through the same setters, so the content is filled from the start. The offset and swap
 * settings only change where and how the buffer is written. Getters always read the unswapped
 * buffer.
 */
using System;
using System.Linq;

using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class MIConfigurationDataLayoutItem : FixedSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "MIConfigurationData";

        private const int InitialLayoutAddress = 0;
        private const int MaxDataOffsetInBytes = 32;
        private const bool NoCrc = true;

        /// <summary>
        /// Four bytes beyond the field data are reserved, so the item is 24 bytes while the buffer
        /// holds 20. With an offset of 4 or less, all 20 bytes fit.
        /// </summary>
        private const int NumOfHeaderBytesReserved = 4;

        /// <summary>
        /// The fields are back-to-back 16-bit words, each offset being the previous offset plus 2:
        /// MasterMode at 0, VRxControlVSet at 2, and so on up to TestMode at 18. A field added
        /// after TestMode would grow sizeOfMiCfgData_B, and the item size with it.
        /// </summary>
        private const int offset_MiCfgMasterMode_B = 0;
        private const int size_MiCfgMasterMode_B = 2;

        private const int offset_MiCfgVRxControlVSet_B = offset_MiCfgMasterMode_B + size_MiCfgMasterMode_B;
        private const int size_MiCfgVRxControlVSet_B = 2;

        private const int offset_MiCfgSyncWordLow_B = offset_MiCfgVRxControlVSet_B + size_MiCfgVRxControlVSet_B;
        private const int size_MiCfgSyncWordLow_B = 2;

        private const int offset_MiCfgSyncWordMid_B = offset_MiCfgSyncWordLow_B + size_MiCfgSyncWordLow_B;
        private const int size_MiCfgSyncWordMid_B = 2;

        private const int offset_MiCfgSyncWordHigh_B = offset_MiCfgSyncWordMid_B + size_MiCfgSyncWordMid_B;
        private const int size_MiCfgSyncWordHigh_B = 2;

        private const int offset_MiCfgMirrorLinkTimeout_B = offset_MiCfgSyncWordHigh_B + size_MiCfgSyncWordHigh_B;
        private const int size_MiCfgMirrorLinkTimeout_B = 2;

        private const int offset_MiCfgProtocol_B = offset_MiCfgMirrorLinkTimeout_B + size_MiCfgMirrorLinkTimeout_B;
        private const int size_MiCfgProtocol_B = 2;

        private const int offset_MiCfgCalibrationMode_B = offset_MiCfgProtocol_B + size_MiCfgProtocol_B;
        private const int size_MiCfgCalibrationMode_B = 2;

        private const int offset_MiCfgLinkAudioMode_B = offset_MiCfgCalibrationMode_B + size_MiCfgCalibrationMode_B;
        private const int size_MiCfgLinkAudioMode_B = 2;

        private const int offset_MiCfgTestMode_B = offset_MiCfgLinkAudioMode_B + size_MiCfgLinkAudioMode_B;
        private const int size_MiCfgTestMode_B = 2;

        private const int sizeOfMiCfgData_B = offset_MiCfgTestMode_B + size_MiCfgTestMode_B;

        private const int LayoutItemSizeInBytes = NumOfHeaderBytesReserved + sizeOfMiCfgData_B;

        /// <summary>
        /// Holds the field values in the order the getters read them. The layout content is a copy
        /// derived from this buffer, so the swap and offset never affect what a getter returns.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat<byte>(0, sizeOfMiCfgData_B).ToArray();

        private bool _endianSwapOnWordBoundary;

        private int _layoutItemDataOffsetInBytes;

        /// <summary>
        /// Each default goes through its range-checked setter, which also rebuilds the layout
        /// content, so the item holds valid data as soon as it is built. At that point the offset
        /// is 0 and no swap applies.
        /// </summary>
        public MIConfigurationDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            MICfgMasterMode = 1;        /* 0:Slave, 1:Master */
            MICfgVRxControlVSet = 3;
            MICfgSyncWordLow = 83;     // "S"
            MICfgSyncWordMid = 138;     // "Z"
            MICfgSyncWordHigh = 174;    // "©"  0xAEh
            MICfgMirrorLinkTimeout = 4;
            MICfgProtocol = 3;
            MICfgCalibrationMode = 0;
            MICfgLinkAudioMode = 0;
            MICfgTestMode = 0;
        }

        /// <summary>
        /// Rebuilds the layout content from the field buffer in four steps: copy, optional swap,
        /// zero padding, write at the offset. It works on a copy so the buffer keeps the byte order
        /// the getters expect.
        /// </summary>
        internal void UpdateLayoutData()
        {

            if (_layoutItemData != null)
            {
                var layoutData = ExArray.GetRange(_layoutItemData, 0, _layoutItemData.Length);

                if (_endianSwapOnWordBoundary)
                {
                    // Walks all 10 words and swaps the bytes at 2*ix and 2*ix+1, so bytes {b0, b1,
                    // b2, b3, ...} become {b1, b0, b3, b2, ...}.
                    for (int ix = 0; ix < (layoutData.Length / 2); ix++)
                    {
                        ExArray.Swap(layoutData, 2 * ix, 2 * ix + 1);
                    }
                }
                // Set offset
                var padding = Enumerable.Repeat<byte>(0, _layoutItemDataOffsetInBytes).ToArray();
                SetRange(0, padding);
                // The item keeps its fixed size, so data past its end is cut off.
                int room = RawContent.Count - _layoutItemDataOffsetInBytes;
                // Example: if RawContent holds the 24 bytes passed to the base and the offset is
                // 10, room is 14. Only data bytes 0 to 13 are written, up to MICfgProtocol, and
                // CalibrationMode, LinkAudioMode and TestMode are cut off.
                if (layoutData.Length > room)
                    layoutData = ExArray.GetRange(layoutData, 0, room);
                SetRange(_layoutItemDataOffsetInBytes, layoutData);
            }
        }

        public int LayoutItemDataOffsetInBytes
        {
            get
            {
                return _layoutItemDataOffsetInBytes;
            }
            set
            {
                // Accepts offsets 0 to 32 inclusive. Any other value throws and leaves both the
                // offset and the content as they were.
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

        public bool EndianSwapOnWordBoundary
        {
            get
            {
                return _endianSwapOnWordBoundary;
            }
            set
            {
                _endianSwapOnWordBoundary = value;
                // The content is rebuilt at once, so switching the swap takes effect without
                // setting any field again.
                UpdateLayoutData();
            }
        }

        public ushort MICfgMasterMode
        {
            get
            {
                // The stored word is read as signed and cast back to unsigned. Every setter caps
                // its value at 0xFF or less, so the result equals the value last set.
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgMasterMode_B);
            }
            set
            {
                // Validation runs before the buffer is written, so a rejected value leaves both
                // the buffer and the layout content unchanged. Only 0 and 1 pass here.
                if (value > 1)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgMasterMode out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgMasterMode_B, value);
                UpdateLayoutData();
            }
        }

        // 2 bit {4:2} - default is 3
        public ushort MICfgVRxControlVSet
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgVRxControlVSet_B);
            }
            set
            {
                if (value > 0x7)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgVRxControlVSet out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgVRxControlVSet_B, value);
                UpdateLayoutData();
            }
        }

        // 8 bit {12:5} - default value is 'S' or 0x53
        public ushort MICfgSyncWordLow
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordLow_B);
            }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordLow out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgSyncWordLow_B, value);
                UpdateLayoutData();
            }
        }

        // 8 bit {20:13}  - default value is 'Z' or 0x8A
        public ushort MICfgSyncWordMid
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordMid_B);
            }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordMid out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgSyncWordMid_B, value);
                UpdateLayoutData();
            }
        }

        // 8 bit {28:21}
        // (0xAE for mother and 0xC3 for daughter)
        public ushort MICfgSyncWordHigh
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordHigh_B);
            }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordHigh out of range...");
                }
                // The cast to short keeps the value, since it is at most 0xFF at this point.
                _layoutItemData.Set16(offset_MiCfgSyncWordHigh_B, (short)value);
                UpdateLayoutData();
            }
        }

        // 3 bit {32:30} Default is 4
        public ushort MICfgMirrorLinkTimeout
        {
            get
            {
                return (ushort)ExArray.GetInt16(this._layoutItemData, offset_MiCfgMirrorLinkTimeout_B);
            }
            set
            {
                if (value > 0x7)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgMirrorLinkTimeout out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgMirrorLinkTimeout_B, (short)value);
                UpdateLayoutData();
            }
        }

        // 4 bit {36:33} Default is 3
        public ushort MICfgProtocol
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgProtocol_B);
            }
            set
            {
                if (value > 0xF)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgProtocol out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgProtocol_B, (short)value);
                UpdateLayoutData();
            }
        }

        // 1 bit {37}
        public ushort MICfgCalibrationMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgCalibrationMode_B);
            }
            set
            {
                if (value > 1)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgCalibrationMode out of range...");
                }
                _layoutItemData.Set16(offset_MiCfgCalibrationMode_B, (short)value); //sets bit 14
                UpdateLayoutData();
            }
        }

        // 1 bit {38}
        public ushort MICfgLinkAudioMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgLinkAudioMode_B);
            }
            set
            {
                // Accepts 0, 1 and 2, the three modes named in the exception message.
                if (value > 2) //please note this test!
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgLinkAudioMode out of range... Valid values are: 0: off, 1: On Acquire/Loss, 2: Repeat on link");
                }
                _layoutItemData.Set16(offset_MiCfgLinkAudioMode_B, (short)value); //sets bit 16
                UpdateLayoutData();
            }
        }

        // 2 bits {39:40}
        public ushort MICfgTestMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgTestMode_B);
            }
            set
            {
                // Accepts 0 to 2, matching the three test modes named in the message.
                if (value > 2)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgTestMode out of range... Valid values are: 0: off, 1: BER logging on device, 2: BER log to BLE");
                }
                _layoutItemData.Set16(offset_MiCfgTestMode_B, (short)value); //sets bit 17 & 18
                UpdateLayoutData();
            }
        }
    }
}
