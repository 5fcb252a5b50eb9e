namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System;
    using System.Linq;
    using System.Resources;

    using Ratatosk;
    using Ratatosk.NvramLayout;

    /// <summary>
    /// Layout of MI Calibration data block, see NVRAM memory map rev.0.11 and MagPi8-B3326-V16-F03-Memory_Map.xlsx
    /// </summary>
    /// <remarks>
    /// Please note that all data is word swapped according to NVRAM memory specification.
    /// Please note you MUST call UpdateLayoutData() before Write() (if layout data has been changed only !!!)
    /// </remarks>
    [Obsolete("Deprecated, use MiCoilCalibrationDataLayoutItem class instead")]
    public class MICalibrationDataLayoutItem : CyveZo.Ratatosk.NvramLayout.FixedSizeLayoutItem
    {
        #region Private Const
        private const string LayoutItemDisplayName = "MICalibrationData";
        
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

        // offsets from NVRAM memory map version 0.11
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
        
        // size of Calibration data
        private const int sizeOfMiCalData_B = 10;

        // layout item size (fixed size according to specification)
        private const int LayoutItemSizeInBytes = 14;

        #endregion

        #region Private Fields

        /// <summary>
        /// Fields are kept in this unswapped buffer and copied into the item buffer by
        /// UpdateLayoutData.
        /// </summary>
        private readonly byte[] _layoutItemData = Enumerable.Repeat<byte>(0, sizeOfMiCalData_B).ToArray();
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
                    // Swaps each byte pair, for example bytes 0x0A 0x00 become 0x00 0x0A.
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
        /// such hardware to provide correct access to MI calibration data.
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

        #region Calibration settings
        
        /// <summary>	
        /// Access the MI VRef Trim data.	
        /// </summary>	
        public ushort MICalVRefTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalVRef_B);
            }
            set
            {
                // Range checks are applied to the value before it is stored as a 16-bit word.
                if (value > 15)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalVRefTrim out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCalVRef_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the MI VDig Trim data.	
        /// </summary>	
        public ushort MICalVDigTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalVDig_B);
            }
            set
            {
                if (value > 7)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalVDigTrim out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCalVDig_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the MI Transmitter Antenna Cap Trim data.	
        /// </summary>	
        public ushort MICalTxAntCapTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalTxAnt_B);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalTxAntCapTrim out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCalTxAnt_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the MI Receiver Antenna Cap Trim data.	
        /// </summary>	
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
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCalRxAnt_B, value);
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>	
        /// Access the MI Receiver LNA If Freq Trim data.	
        /// </summary>	
        public ushort MICalRxLnaIfFreqTrim
        {
            get
            {
                return (ushort)ExArray.GetInt16(_layoutItemData, offset_MiCalRxLnaIf_B);
            }
            set
            {
                if (value > 63)
                {
                    throw new ArgumentOutOfRangeException("value", "MICalRxLnaIfFreqTrim out of range...");
                }
                else
                {
                    BufferExtensions.Set16(_layoutItemData, offset_MiCalRxLnaIf_B, (Int16)value);
                    UpdateLayoutData();
                }
            }
        }

        #endregion

        /// <summary>	
        /// Constructor.	
        /// </summary>	
        public MICalibrationDataLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc) 
        { 
            // Default values are set according to the BTest3 implementation. Changed from Python
            // implementation default data (0 on all settings).
            MICalVRefTrim = sizeOfMiCalData_B;
            // MICalVRefTrim above is given sizeOfMiCalData_B, which is 10 and within its limit of
            // 15.
            MICalVDigTrim = 4;
            MICalTxAntCapTrim = 67;
            // The receive trim is derived from the transmit trim: 67 - 3 gives 64.
            MICalRxAntCapTrim = (ushort)(MICalTxAntCapTrim - 3);
            MICalRxLnaIfFreqTrim = 47;
        }
    }
}
