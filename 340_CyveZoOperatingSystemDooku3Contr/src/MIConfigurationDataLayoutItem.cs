namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using CyveZo.Ratatosk.NvramLayout;
    using Ratatosk;
    using System;
    using System.Linq;

    /// <summary>
    /// Layout of MI Configuration data block, see NVRAM memory map rev.0.13 and MagPi8-B3254-V16-F02-Memory_Map.xlsx
    /// </summary>
    /// <remarks>
    /// Please note that all data is word swapped according to NVRAM memory specification.
    /// Please note you MUST call UpdateLayoutData() before Write() (if layout data has been changed only !!!)
    /// </remarks>
    [Obsolete("Deprecated, should not be used anymore")]
    public class MIConfigurationDataLayoutItem : CyveZo.Ratatosk.NvramLayout.FixedSizeLayoutItem
	{
        #region Private Const
        private const string LayoutItemDisplayName = "MIConfigurationData";
        
        private const int InitialLayoutAddress = 0;

        /// <summary>
        /// Upper bound for LayoutItemDataOffsetInBytes.
        /// </summary>
        private const int MaxDataOffsetInBytes = 32;

        /// <summary>
        /// Passed to the base constructor as its CRC flag.
        /// </summary>
        private const bool NoCrc = true;

        private const int NumOfHeaderBytesReserved = 4;

        // offsets and lengths from NVRAM memory map version 0.13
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
        /// Ten two-byte fields make up twenty data bytes.
        /// </summary>
        private const int sizeOfMiCfgData_B = 20;

        /// <summary>
        /// The item size is fixed at 24 bytes, so with an offset above 4 the end of the 20 data
        /// bytes is cut off at the end of the item.
        /// </summary>
        private const int LayoutItemSizeInBytes = 24;

        #endregion

        #region Private Fields

        /// <summary>
        /// Fields are kept in this unswapped buffer and copied into the item buffer by
        /// UpdateLayoutData.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat<byte>(0, sizeOfMiCfgData_B).ToArray();
        private bool _endianSwapOnWordBoundary;
        private int _layoutItemDataOffsetInBytes;

        #endregion

        #region Internal

        /// <summary>
        /// Called whenever layout item data has changed or if data
        /// offset or endian swap state changes. Rewrites the underlying buffer
        /// inlcuding reset (0x00) of the full header and swapping if requested.
        /// </summary>
        internal void UpdateLayoutData()
        {
            if (_layoutItemData != null)
            {
                // A copy is swapped, so _layoutItemData keeps its original byte order and swapping
                // is never applied twice.
                byte[] tmpBuffer = ExArray.GetRange(_layoutItemData, 0, _layoutItemData.Length);
                byte[] headerData;

                if (_endianSwapOnWordBoundary)
                {
                    // Swaps each of the ten byte pairs in place.
                    for (int i = 0; i < tmpBuffer.Length / 2; i++)
                    {
                        ExArray.Swap(tmpBuffer, 2 * i, 2 * i + 1);
                    }
                }

                // Every byte in front of the data is zeroed each time, so anything in the header
                // is overwritten.
                headerData = Enumerable.Repeat<byte>(0, _layoutItemDataOffsetInBytes).ToArray();
                SetRange(0, headerData);
                // The item keeps its fixed size, so data past its end is cut off.
                int room = RawContent.Count - _layoutItemDataOffsetInBytes;
                if (tmpBuffer.Length > room)
                    tmpBuffer = ExArray.GetRange(tmpBuffer, 0, room);
                SetRange(_layoutItemDataOffsetInBytes, tmpBuffer);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Access the offset of the layout item data in bytes. For some
        /// platforms, byte [0:3] are reserved for a CRC. Hence, offset must be set to 4 for
        /// such hardware to provide correct access to MI configuration data.
        /// </summary>
        public int LayoutItemDataOffsetInBytes
        {
            get
            {
                return _layoutItemDataOffsetInBytes;
            }
            set
            {
                if (value >= 0 && value <= MaxDataOffsetInBytes)
                {
                    _layoutItemDataOffsetInBytes = value;
                    // The buffer is rebuilt immediately so the data moves to the new offset.
                    UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "LayoutItemDataOffsetInInBytes out of range: [0; 32]");
                }
            }
        }

        /// <summary>
        /// Access the endian swap mode. Remember this property MUST be set
        /// before any write access to layout item data occurs, in order to
        /// keep data consistency on underlying buffer.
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
                // Rebuilding right away keeps the item buffer in step with the new byte order.
                UpdateLayoutData();
            }
        }
        #endregion

        #region Configuration settings

        /// <summary>	
        /// Access the Master Mode data.	
        /// </summary>	
        public ushort MICfgMasterMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgMasterMode_B);
            }
            set
            {
                // Each setter range-checks the value and then calls UpdateLayoutData, so every
                // single assignment rebuilds the whole item buffer.
                if (value > 1)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgMasterMode out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgMasterMode_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the VRx Control VSet data.	
        /// </summary>	
        public ushort MICfgVRxControlVSet
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgVRxControlVSet_B);
            }
            set
            {
                if (value > 7)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgVRxControlVSet out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgVRxControlVSet_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the 'Sync W LSB7:0' data.	
        /// </summary>	
        public ushort MICfgSyncWordLow
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordLow_B);
            }
            set
            {
                // Each sync word part is one byte wide and is held in its own 16-bit word.
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordLow out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgSyncWordLow_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the 'Sync W MID7:0' data.	
        /// </summary>	
        public ushort MICfgSyncWordMid
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordMid_B);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordMid out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgSyncWordMid_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the 'Sync W High7:0' data.	
        /// </summary>	
        public ushort MICfgSyncWordHigh
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgSyncWordHigh_B);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgSyncWordHigh out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgSyncWordHigh_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>
        /// Access the 'Mirror Link Timeout' data.
        /// </summary>
        public ushort MICfgMirrorLinkTimeout
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgMirrorLinkTimeout_B);
            }
            set
            {
                if (value > 7)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgMirrorLinkTimeout out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgMirrorLinkTimeout_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the Protocol data.	
        /// </summary>	
        public ushort MICfgProtocol
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgProtocol_B);
            }
            set
            {
                if (value > 15)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgProtocol out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgProtocol_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the Calibration Mode data.	
        /// </summary>	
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
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgCalibrationMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the Link Audio Mode data.	
        /// </summary>	
        public ushort MICfgLinkAudioMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgLinkAudioMode_B);
            }
            set
            {
                if (value > 2)
                {
                    // Valid values are 0 to 2, as listed in the exception message.
                    throw new ArgumentOutOfRangeException("value", "MICfgLinkAudioMode out of range... Valid values are: 0: off, 1: On Acquire/Loss, 2: Repeat on link");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgLinkAudioMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the Test mode data.	
        /// </summary>	
        public ushort MICfgTestMode
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCfgTestMode_B);
            }
            set
            {
                if (value > 2)
                {
                    throw new ArgumentOutOfRangeException("value", "MICfgTestMode out of range... Valid values are: 0: off, 1: BER logging on device, 2: BER log to BLE");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCfgTestMode_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        #endregion

        /// <summary>	
        /// Constructor.	
        /// </summary>	
        public MIConfigurationDataLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc) 
        {
            // Default values are set according to the BTest3 implementation. Changed from Python
            // implementation default data (0 on all settings).

            // master mode
            MICfgMasterMode = 1;

            // Vrx control
            MICfgVRxControlVSet = 3;

            // Sync Word
            MICfgSyncWordLow = 0x53;
            // The three sync word defaults are all within the 255 limit of their setters.
            MICfgSyncWordMid = 0x8A;
            MICfgSyncWordHigh = 0xAE;

            // Link timeout
            MICfgMirrorLinkTimeout = 4;

            // Protocol
            MICfgProtocol = 3;

            // Cal mode
            MICfgCalibrationMode = 0;

            // Link Audio Mode
            MICfgLinkAudioMode = 0;

            // set test mode, e.g device is NOT in test mode
            MICfgTestMode = 0;
        }
    }
}
