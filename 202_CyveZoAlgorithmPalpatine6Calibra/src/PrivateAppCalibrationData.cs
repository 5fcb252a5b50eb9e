/*
 * Holds two production offsets and nine rear-microphone filter coefficients per class; the CBAS
 * class adds a second, swapped coefficient array.
 */
namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class PrivateAppCalibrationData
    {
        public short ProdSystemCalOffset;
        public short ProdInputCalOffset;
        /// <summary>
        /// Each instance gets its own array, which defaults to zero except 16384 at index 1.
        /// </summary>
        public short[] MicRearFilterCoefficents = new short[] { 0,16384,0,0,0,0,0,0,0};
    }

    public class PrivateAppCalibrationDataCBAS
    {
        public short ProdSystemCalOffset;
        public short ProdInputCalOffset;
        public short[] MicRearFilterCoefficents = new short[] { 0, 16384, 0, 0, 0, 0, 0, 0, 0 };
        public short[] SwappedMicRearFilterCoefficents = new short[] { 0, 16384, 0, 0, 0, 0, 0, 0, 0 };
    }
}
