/*
 * Exposes four 16-bit coil calibration values stored directly in a twelve-byte item, at byte
 * offsets 4, 6, 8 and 10 after four reserved bytes. Each property reads or writes its two bytes
 * with BitConverter in the machine's byte order, and setters check their range before writing. The
 * last value is checked together with the frequency trim it offsets.
 */
using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class MiCoilCalibrationDataLayoutItem : FixedSizeLayoutItem
    {
        #region Layout definition

        const string LayoutItemDisplayName = "MICoilCalibrationData";
        const int InitialLayoutAddress = 0;
        const bool NoCrc = false;
        const int ReservedOffsetInBytes = 4;

        const int OffsetMiCalTxAntB = 4;
        const int SizeMiCalTxAntB = 2;
        const int OffsetMiCalRxAntB = 6;
        const int SizeMiCalRxAntB = 2;
        const int OffsetMiCalRxLnaIfB = 8;
        const int SizeMiCalRxLnaIfB = 2;
        const int OffsetMiCalRxLnaIfOffsetB = 10;
        const int SizeMiCalRxLnaIfOffsetB = 2;

        const int LayoutItemSizeInBytes = 12;

        #endregion

        /// <summary>
        /// A coarse adjustment C:o an Tx antenna
        /// </summary>
        public UInt16 MiCalTxAntCapTrim
        {
            get { return BitConverter.ToUInt16(GetRange(OffsetMiCalTxAntB, SizeMiCalTxAntB), 0); }
            set
            {
                if (value > 0xFF)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalTxAntCapTrim out of range: [0; 255]");
                // A rejected value throws before SetRange, so the stored bytes stay as they were.
                SetRange(OffsetMiCalTxAntB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// A coarse adjustment C:o an Rx antenna
        /// </summary>
        public UInt16 MiCalRxAntCapTrim
        {
            get { return BitConverter.ToUInt16(GetRange(OffsetMiCalRxAntB, SizeMiCalRxAntB), 0); }
            set
            {
                if (value > 0xFF)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalRxAntCapTrim out of range: [0; 255]");
                SetRange(OffsetMiCalRxAntB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// Base adjustment to RxLna+RxIf frequency
        /// </summary>
        public UInt16 MiCalRxLnaIfFreqTrim
        {
            get { return BitConverter.ToUInt16(GetRange(OffsetMiCalRxLnaIfB, SizeMiCalRxLnaIfB), 0); }
            set
            {
                if (value > 0x3F)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "MICalRxLnaIfFreqTrim out of range: [0; 63]");
                SetRange(OffsetMiCalRxLnaIfB, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// Offset adjustment to RxLna+RxIf frequency
        /// NVRAM frequency (MICalRxLnaIfFreqTrim + MICalRxLnaIfOffset) must remain in the range of: [0; 63]
        /// </summary>
        public Int16 MiCalRxLnaIfOffset
        {
            // The offset is read as signed Int16, so negative offsets such as -6 come back
            // negative.
            get { return BitConverter.ToInt16(GetRange(OffsetMiCalRxLnaIfOffsetB, SizeMiCalRxLnaIfOffsetB), 0); }
            set
            {
                // The Int16 and UInt16 operands are added as int, so the sum cannot wrap. Trim 47
                // with offset -6 gives 41, inside 0..63, while offset 20 gives 67 and throws.
                if (value + MiCalRxLnaIfFreqTrim < 0 || value + MiCalRxLnaIfFreqTrim > 0x3F)
                    throw new ArgumentOutOfRangeException(nameof(value), value + MiCalRxLnaIfFreqTrim, "MICalRxLnaIfFreqTrim + MICalRxLnaIfOffset out of range: [0; 63]");
                SetRange(OffsetMiCalRxLnaIfOffsetB, BitConverter.GetBytes(value));
            }
        }

        public MiCoilCalibrationDataLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            // Order matters: the frequency trim is set before the offset because the offset setter
            // checks against the trim already stored. With the trim still at 0, an offset of -6
            // would fail. Rx here becomes 67 - 3 = 64.
            MiCalTxAntCapTrim = 67; //value found in the prototype ini-file.
            MiCalRxAntCapTrim = (ushort)(MiCalTxAntCapTrim - 3); //value found in the prototype ini-file.
            MiCalRxLnaIfFreqTrim = 47; //value found in the prototype ini-file.
            MiCalRxLnaIfOffset = -6;
        }
    }
}
