/*
 * A variant of the calibration layout at the same address and size. It keeps the offsets at 18 and
 * 20, adds a second nine-coefficient filter at 22, and treats only 76 bytes from 40 as unused. Its
 * NotUsedBytes, Reset and Syndrome hide the base members, so which one runs depends on the static
 * type of the reference.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace CyveZo.Algorithm.Palpatine6
{
    public class PrivateAppCalibrationCBAS : PrivateAppCalibration
    {
        const int startAddress = 0x3E800;
        const int length = 118;
        const int filterSize = 9;

        //INTERNAL USE Offsets
        const int productionSystemOffset = 18;              //size 2
        const int productInputOffset = 20;                  //size 2
        const int swappedRearZoomFilterOffset = 22;         //size 2*9
        const int notUsedOffset = 40;                       //size 76
        const int internalCrcOffset = 116;                  //not used in CBAS

        public short[] SwappedZoomRearFilterCoefficients
        {
            get
            {
                short[] output = new short[filterSize];
                // Coefficient n is at 22 + 2n, so the nine values occupy 22–39 and end where the
                // unused bytes begin.
                for (int n = 0; n < filterSize; n++) { output[n] = GetInt16(swappedRearZoomFilterOffset + n * 0x2); }
                return output;
            }

            set
            {
                if (value == null || value.Length != filterSize) { throw new ArgumentException(); }
                base.SetRange(swappedRearZoomFilterOffset, value.SelectMany(BitConverter.GetBytes));
            }
        }

        [ReadOnly(true)]
        public byte[] NotUsedBytes
        {
            get { return GetRange(notUsedOffset, 76); }
            set
            {
                if (value == null || value.Length != 76)
                { throw new ArgumentException(string.Format("CBAS Not used byte array must be != null and length = {0}", 76)); }
                // 76 bytes fill offsets 40–115, ending before the syndrome at 116.
                base.SetRange(notUsedOffset, value);
            }
        }

        public new void Reset()
        {
            base.Reset();
            // The base Reset writes offsets 0–21, so this write to 22–39 is independent of it.
            SwappedZoomRearFilterCoefficients = new short[] { 0, 16384, 0, 0, 0, 0, 0, 0, 0 };
        }

        private short Syndrome
        {
            get => GetInt16(internalCrcOffset);

            set => SetData(internalCrcOffset, value);
        }
    }
}
