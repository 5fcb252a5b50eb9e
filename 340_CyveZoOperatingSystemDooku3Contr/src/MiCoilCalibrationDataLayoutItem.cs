namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System;
    using System.Linq;
    using System.Resources;

    using Ratatosk;
    using Ratatosk.NvramLayout;

    /// <summary>
    /// Layout of MI Calibration data block, see Magic8 NVRAM Memory Map - Rev 0.40, document number 3785988 (magpi8_memorymap_svn9279.xlsx)
    /// </summary>
    /// <remarks>
    /// Please note you MUST call UpdateLayoutData() before Write() (if layout data has been changed only !!!)
    /// </remarks>
    public class MiCoilCalibrationDataLayoutItem : FixedSizeLayoutItem
    {
        #region Private Const
        private const string LayoutItemDisplayName = "MICoilCalibrationData";

        private const int InitialLayoutAddress = 0;

        /// <summary>
        /// Passed to the base constructor as its CRC flag.
        /// </summary>
        private const bool NoCrc = false;

        /// <summary>
        /// The first four bytes are left for the header, so data starts at offset 4.
        /// </summary>
        private const int ReservedOffsetInBytes = 4;

        // offsets and lengths from NVRAM memory map version 0.40
        
        private const int OffsetMiCalTxAntB = 4;
        private const int SizeMiCalTxAntB = 2;
        
        private const int OffsetMiCalRxAntB = 6;
        private const int SizeMiCalRxAntB = 2;
        
        private const int OffsetMiCalRxLnaIfB = 8;
        private const int SizeMiCalRxLnaIfB = 2;

        private const int OffsetMiCalRxLnaIfOffsetB = 10;
        private const int SizeMiCalRxLnaIfOffsetB = 2;

        // layout item size (fixed size according to specification)
        private const int LayoutItemSizeInBytes = 12;
        #endregion

        #region Calibration settings

        /// <summary>	
        /// Access the MI Transmitter Antenna Cap Trim data.	
        /// </summary>	
        public ushort MiCalTxAntCapTrim
        {
            get
            {
                // Reads and writes go straight to the item buffer through BitConverter, in the
                // machine's byte order.
                return BitConverter.ToUInt16(GetRange(OffsetMiCalTxAntB, SizeMiCalTxAntB), 0);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalTxAntCapTrim out of range: [0; 255]");
                }
                SetRange(OffsetMiCalTxAntB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>	
        /// Access the MI Receiver Antenna Cap Trim data.	
        /// </summary>	
        public ushort MiCalRxAntCapTrim
        {
            get
            {
                return BitConverter.ToUInt16(GetRange(OffsetMiCalRxAntB, SizeMiCalRxAntB), 0);
            }
            set
            {
                if (value > 255)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalRxAntCapTrim out of range: [0; 255]");
                }
                SetRange(OffsetMiCalRxAntB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>	
        /// Access the MI Receiver LNA If Freq Trim data.	
        /// </summary>	
        public ushort MiCalRxLnaIfFreqTrim
        {
            get
            {
                return BitConverter.ToUInt16(GetRange(OffsetMiCalRxLnaIfB, SizeMiCalRxLnaIfB), 0);
            }
            set
            {
                if (value > 63)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalRxLnaIfFreqTrim out of range: [0; 63]");
                }
                SetRange(OffsetMiCalRxLnaIfB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>	
        /// Access the MI Receiver LNA If Offset data.
        /// This offset will be added to the value of Receiver LNA If Freq Trim when it is written to NVRAM.
        /// The sum of MiCalRxLnaIfFreqTrim and MiCalRxLnaIfOffset can be in the interval [0; 63].
        /// </summary>	
        public short MiCalRxLnaIfOffset
        {
            get
            {
                return BitConverter.ToInt16(GetRange(OffsetMiCalRxLnaIfOffsetB, SizeMiCalRxLnaIfOffsetB), 0);
            }
            set
            {
                // The limit applies to the sum with the frequency trim currently stored, so the
                // frequency trim must be set first.
                if (value + MiCalRxLnaIfFreqTrim < 0 || value + MiCalRxLnaIfFreqTrim > 63)
                {
                    throw new ArgumentOutOfRangeException("value", (value + MiCalRxLnaIfFreqTrim), "MICalRxLnaIfFreqTrim + MICalRxLnaIfOffset out of range: [0; 63]");
                }
                // Only the offset itself is stored here; the sum is not written to any field in
                // this class.
                SetRange(OffsetMiCalRxLnaIfOffsetB, BitConverter.GetBytes(value));
            }
        }
        #endregion

        /// <summary>	
        /// Constructor.	
        /// </summary>	
        public MiCoilCalibrationDataLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // Default values are set according to the BTest3 implementation. Changed from Python
            // implementation default data (0 on all settings).
            MiCalTxAntCapTrim = 67;
            MiCalRxAntCapTrim = (ushort)(MiCalTxAntCapTrim - 3);
            MiCalRxLnaIfFreqTrim = 47;
            // Set after the frequency trim of 47, so the sum is 47 + (-6) = 41, inside [0; 63].
            MiCalRxLnaIfOffset = -6;
        }
    }
}
