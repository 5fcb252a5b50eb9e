/*
 * Maps a fixed 118-byte NVRAM item named PrivateApplicationCalibration, starting at 0x3E800, onto
 * typed properties. It holds nine 16-bit filter coefficients at offset 0, two 16-bit offsets at 18
 * and 20, 94 unused bytes from 22, and a 16-bit syndrome at 116. Access goes through the base
 * class's offset readers and writers. BeforeWrite and AfterRead both set the syndrome to a
 * constant.
 */
using System;
using System.Linq;
using System.ComponentModel;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Algorithm.Palpatine6
{
    public class PrivateAppCalibration : FixedSizeLayoutItem
    {
        const int startAddress = 0x3E800;
        const int length = 118;
        const int filterSize = 9;

        //INTERNAL USE Offsets
        const int rearZoomFilterOffset = 0;
        const int productionSystemOffset = 18;
        const int productInputOffset = 20;
        const int notUsed = 22;
        const int internalCrcOffset = 116;

        public short[] ZoomRearFilterCoefficients
        {
            get
            {
                short[] output = new short[filterSize];
                // Each coefficient is two bytes, so coefficient n sits at n*2. This works only
                // because the filter offset is 0.
                for (int n = 0; n < filterSize; n++) { output[n] = GetInt16(n * 0x2); }
                return output;
            }

            set
            {
                if (value == null || value.Length != filterSize) { throw new ArgumentException(); }
                // The nine values expand to 18 bytes in BitConverter's machine byte order, filling
                // offsets 0–17.
                base.SetRange(rearZoomFilterOffset, value.SelectMany(BitConverter.GetBytes));
            }
        }

        public short ProductionSystemCalibrationOffset
        {
            get { return GetInt16(productionSystemOffset); }
            set { SetData(productionSystemOffset, value); }
        }

        public short ProductionInputCalibrationOffset
        {
            get { return GetInt16(productInputOffset); }
            set { SetData(productInputOffset, value); }
        }

        [ReadOnly(true)]
        public byte[] NotUsedBytes
        {
            get { return GetRange(notUsed, 94); }
            set
            {
                // 118 - 24 = 94 bytes covers offsets 22–115, stopping just before the syndrome.
                if (value == null || value.Length != (118 - 24))
                {
                    throw new ArgumentException(string.Format("Not used byte array must be != null and length = {0}", 118 - 24));
                }
                base.SetRange(notUsed, value);
            }
        }

        private short Syndrome
        {
            get { return GetInt16(internalCrcOffset); }
            set { SetData(internalCrcOffset, value); }
        }

        public PrivateAppCalibration() : base("PrivateApplicationCalibration", startAddress, length, true) { }

        protected PrivateAppCalibration(System.Data.DataRow row) : base(row) { }

        public void Reset()
        {
            // The default filter has only its second tap set, to 16384; the other eight are zero.
            ZoomRearFilterCoefficients = new short[] { 0, 16384, 0, 0, 0, 0, 0, 0, 0 };
            ProductionSystemCalibrationOffset = 0;
            ProductionInputCalibrationOffset = 0;
        }

        public override void BeforeWrite()
        {
            // The syndrome is set to a fixed constant, not computed from the stored data.
            Syndrome = 0x1862;
        }

        public override void AfterRead()
        {
            Syndrome = 0x1862;
        }
    }
}
