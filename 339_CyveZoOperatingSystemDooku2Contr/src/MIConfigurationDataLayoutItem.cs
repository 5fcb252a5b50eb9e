/*
 * Keeps ten 16-bit configuration settings in a twenty-byte buffer and mirrors it into a
 * twenty-four-byte item made of four reserved header bytes plus the data. Each setter checks its
 * range, writes the value into the buffer and calls UpdateLayoutData. That method can swap the
 * bytes of every word, zeroes the bytes before the data offset, and copies the data after them,
 * cut at the end of the raw content. Changing the offset or the swap flag reruns the same copy, so
 * the raw content follows the buffer, offset and flag together.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Obsolete("Deprecated, should not be used anymore")]
    public class MIConfigurationDataLayoutItem : FixedSizeLayoutItem
    {
        #region Layout definition

        private const string LayoutItemDisplayName = "MIConfigurationData";
        private const int InitialLayoutAddress = 0;
        private const int MaxDataOffsetInBytes = 32;
        private const bool NoCrc = true;

        private const int NumOfHeaderBytesReserved = 4;

        private const int offset_MiCfgMasterMode_B = 0;
        private const int size_MiCfgMasterMode_B = 2;

        private const int offset_MiCfgVRxControlVSet_B = 2;
        private const int size_MiCfgVRxControlVSet_B = 2;

        private const int offset_MiCfgSyncWordLow_B = 4;
        private const int size_MiCfgSyncWordLow_B = 2;

        private const int offset_MiCfgSyncWordMid_B = 6;
        private const int size_MiCfgSyncWordMid_B = 2;

        private const int offset_MiCfgSyncWordHigh_B = 8;
        private const int size_MiCfgSyncWordHigh_B = 2;

        private const int offset_MiCfgMirrorLinkTimeout_B = 10;
        private const int size_MiCfgMirrorLinkTimeout_B = 2;

        private const int offset_MiCfgProtocol_B = 12;
        private const int size_MiCfgProtocol_B = 2;

        private const int offset_MiCfgCalibrationMode_B = 14;
        private const int size_MiCfgCalibrationMode_B = 2;

        private const int offset_MiCfgLinkAudioMode_B = 16;
        private const int size_MiCfgLinkAudioMode_B = 2;

        private const int offset_MiCfgTestMode_B = 18;
        private const int size_MiCfgTestMode_B = 2;


        /// <summary>
        /// Added to the four reserved bytes, this gives the 24-byte item size passed to the base.
        /// </summary>
        private const int sizeOfMiCfgData_B = size_MiCfgMasterMode_B + size_MiCfgVRxControlVSet_B + size_MiCfgSyncWordLow_B +
                                              size_MiCfgSyncWordMid_B + size_MiCfgSyncWordHigh_B + size_MiCfgMirrorLinkTimeout_B + size_MiCfgProtocol_B + size_MiCfgCalibrationMode_B + size_MiCfgLinkAudioMode_B + size_MiCfgTestMode_B;
          // = 20

        private const int LayoutItemSizeInBytes = NumOfHeaderBytesReserved + sizeOfMiCfgData_B;
        #endregion

        /// <summary>
        /// When true, UpdateLayoutData swaps the two bytes of every word on the way into the raw
        /// content; the default false keeps the buffer's order.
        /// </summary>
        private bool _endianSwapOnWordBoundary;
        /// <summary>
        /// This is the buffer the setters write into. Each field owns two bytes at an even offset
        /// from 0 to 18, and the raw content is built only from here.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat((byte)0, sizeOfMiCfgData_B).ToArray();

        /// <summary>
        /// This is the number of bytes before the data in the raw content. It starts at 0, so until
        /// it is set the data fills bytes 0..19 and the header area carries data.
        /// </summary>
        private int _layoutItemDataOffsetInBytes;

        public MIConfigurationDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // Each assignment goes through its setter, so every default is range-checked and each
            // one re-copies the buffer into the raw content, ten copies in all.
            MICfgMasterMode = 1; //value found in the prototype ini-file.
            MICfgVRxControlVSet = 3; //value found in the prototype ini-file.
            MICfgSyncWordLow = 83; //value found in the prototype ini-file.
            MICfgSyncWordMid = 138; //value found in the prototype ini-file.
            MICfgSyncWordHigh = 174; //value found in the prototype ini-file.
            MICfgMirrorLinkTimeout = 4; //value found in the prototype ini-file.
            MICfgProtocol = 3; //value found in the prototype ini-zfile.
            MICfgCalibrationMode = 0; //value found in the prototype ini-zfile.
            MICfgLinkAudioMode = 0; //value found in the prototype ini-zfile.
            MICfgTestMode = 0; //value found in the prototype ini-zfile.
        }

        /// <summary>
        /// Every setter calls this. It rebuilds the whole data area from the buffer instead of
        /// patching a single field.
        /// </summary>
        internal void UpdateLayoutData()
        {
            if (_layoutItemData != null)
            {
                var reorderedBytes = _layoutItemData.GetRange(0, _layoutItemData.Length);

                if (_endianSwapOnWordBoundary)
                {
                    // For twenty bytes the loop makes ten swaps, one per field, turning bytes b0
                    // b1 of each word into b1 b0.
                    for (var i = 0; i < (reorderedBytes.Length / 2); i++)
                        reorderedBytes.Swap(2 * i, 2 * i + 1);
                }

                // If the raw content is the 24 bytes given to the base, offset 4 zeroes the four
                // header bytes and the data fills bytes 4..23 exactly.
                var reservedBytes = Enumerable.Repeat<byte>(0, _layoutItemDataOffsetInBytes).ToArray();
                SetRange(0, reservedBytes);
                // For example, offset 8 leaves room for 16 of 24 bytes, so the last four data
                // bytes, the link audio mode and the test mode, are not written.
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
                // The limit is 32. However, with offsets above 4 the end of the twenty data bytes
                // is cut off at the twenty-four-byte item size.
                if (value >= 0 && value <= MaxDataOffsetInBytes)
                {
                    // The offset is stored before UpdateLayoutData runs, so the copy already uses
                    // the new value.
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
                // The flag takes effect at once, because the raw content is rebuilt with or
                // without the swap.
                _endianSwapOnWordBoundary = value;
                UpdateLayoutData();
            }
        }

        public UInt16 MICfgMasterMode
        {
            // Getters return the stored word cast to UInt16. Every range in this class ends at
            // 0xFF or lower, so the value comes back unchanged.
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgMasterMode_B); }
            set
            {
                // Allowed range is 0..1.
                if (value > 0x1)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgMasterMode out of range...");
                }
                else
                {
                    // A rejected value throws before this write, leaving the buffer and raw
                    // content as they were.
                    _layoutItemData.Set16(offset_MiCfgMasterMode_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgVRxControlVSet
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgVRxControlVSet_B); }
            set
            {
                // Allowed range is 0..7.
                if (value > 0x7)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgVRxControlVSet out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgVRxControlVSet_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgSyncWordLow
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgSyncWordLow_B); }
            set
            {
                // Each of the three sync-word parts has its own 16-bit slot and accepts 0..255;
                // the defaults 83, 138 and 174 all fit.
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgSyncWordLow out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgSyncWordLow_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgSyncWordMid
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgSyncWordMid_B); }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgSyncWordMid out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgSyncWordMid_B, value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgSyncWordHigh
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgSyncWordHigh_B); }
            set
            {
                if (value > 0xFF)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgSyncWordHigh out of range...");
                }
                else
                {
                    // The cast to Int16 keeps the number, since 0..255 fits a signed 16-bit value.
                    _layoutItemData.Set16(offset_MiCfgSyncWordHigh_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgMirrorLinkTimeout
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgMirrorLinkTimeout_B); }
            set
            {
                // Allowed range is 0..7.
                if (value > 0x07)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgMirrorLinkTimeout out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgMirrorLinkTimeout_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgProtocol
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgProtocol_B); }
            set
            {
                // Allowed range is 0..15.
                if (value > 0x0F)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgProtocol out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgProtocol_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgCalibrationMode
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgCalibrationMode_B); }
            set
            {
                // Allowed range is 0..1.
                if (value > 0x01)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "MICfgCalibrationMode out of range...");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgCalibrationMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgLinkAudioMode
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgLinkAudioMode_B); }
            set
            {
                // Allowed range is 0..2.
                if (value > 0x02)
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        "MICfgLinkAudioMode out of range... Valid values are: 0: off, 1: On Acquire/Loss, 2: Repeat on link");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgLinkAudioMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        public UInt16 MICfgTestMode
        {
            get { return (UInt16)_layoutItemData.GetInt16(offset_MiCfgTestMode_B); }
            set
            {
                // Allowed range is 0..2.
                if (value > 0x02)
                {
                    throw new ArgumentOutOfRangeException(nameof(value),
                        "MICfgTestMode out of range... Valid values are: 0: off, 1: BER logging on device, 2: BER log to BLE");
                }
                else
                {
                    _layoutItemData.Set16(offset_MiCfgTestMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }
    }
}
