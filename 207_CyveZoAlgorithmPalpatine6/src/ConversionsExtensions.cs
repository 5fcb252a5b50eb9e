using System.Linq;
using Numeric = CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Extension methods that give a uniform ToFix and FromFix style of name to the Ratatosk
    /// Numeric conversion routines.
    /// </summary>
    public static class ConversionsExtensions
    {
        #region Standard conversions with new explicit naming

        #region Double extensions

        /// <summary>
        /// Conversion of double value to CyveZo fixed point value (short). This conversion impports use of scaling factor when the input value cant be represented fractionally (for example 1.65)
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16"/>
        public static short ToFix(this double value)
        {
            // The value is narrowed to float before conversion, so precision beyond float is lost
            // here.
            return Numeric.Conversions.Single2SFix16((float)value);
        }

        /// <summary>
        /// Conversion of double array to CyveZo fixed point value arraye (short). This conversion impports use of scaling factor when the input value cant be represented fractionally (for example 1.65)
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16"/>
        public static short[] ToFix(this double[] value)
        {
            // Throws on a null array, and returns an empty array for an empty one.
            return value.Select(s => Numeric.Conversions.Single2SFix16((float)s)).ToArray();
        }

		
        /// <summary>
        /// Conversion of float to CyveZo fixed point value (short). This conversion impports use of scaling factor when the input value cant be represented fractionally (for example 1.65)
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16"/>
        public static short ToFix(this float value)
        {
            // Widens to double only to share the double path, which narrows back to float, so no
            // precision is gained.
            return ToFix((double)value);
        }

        /// <summary>
        /// Conversion of float array to CyveZo fixed point value array (short). This conversion impports use of scaling factor when the input value cant be represented fractionally (for example 1.65)
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16"/>
        public static short[] ToFix(this float[] value)
        {
            // Converts each float directly, with no trip through double.
            return value.Select(s => Numeric.Conversions.Single2SFix16(s)).ToArray();
        }

        /// <summary>
        /// Conversion of double to N_N fixed point number
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16_N_N"/>
        public static short ToFix(this double value, Numeric.Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            // The format argument chooses the split between integer and fractional bits, in place
            // of the default 16-bit format.
            return Numeric.Conversions.Single2SFix16_N_N(fixPointNumberFormat, (float)value);
        }

        /// <summary>
        /// Conversion of float to N_N fixed point number
        /// </summary>
        /// <seealso cref="Conversions.Single2SFix16_N_N"/>
        public static short ToFix(this float value, Numeric.Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return ToFix((double)value, fixPointNumberFormat);
        }

        /// <summary>
        /// Unsigned 16-bit counterpart of ToFix, with the same narrowing to float.
        /// </summary>
        public static ushort ToUFix(this double value)
        {
            return Numeric.Conversions.Single2UFix16((float)value);
        }

        /// <summary>
        /// Conversion of double to large 32 bit fixed point number
        /// </summary>
        /// <seealso cref="Conversions.Double2SFix32"/>
        public static int ToLFix(this double value)
        {
            // Goes straight from double, so unlike the 16-bit conversions there is no narrowing to
            // float.
            return Numeric.Conversions.Double2SFix32(value);
        }

        /// <summary>
        /// Conversion of fractional decibel to decibels in DSP format
        /// </summary>
        public static short ToDSPdB(this double value)
        {
            // Narrows to float before the DSP dB conversion.
            return Numeric.Conversions.Db2DspDb((float)value);
        }

        /// <summary>
        /// Conversion of fractional decibel to decibels in DSP format
        /// </summary>
        public static short ToDSPdB(this float value)
        {
            return ToDSPdB((double)value);
        }

        /// <summary>
        /// Conversion of bool to CyveZo fixed point 1 and 0 (short)
        /// </summary>
        /// <seealso cref="Conversions.CsBool2DspSInt16"/>
        public static short ToBool(this bool value)
        {
            // Maps a bool onto the 16-bit representation the DSP uses for true and false.
            return Numeric.Conversions.CsBool2DspSInt16(value);
        }


        #endregion

        #region Short extensions

        /// <summary>
        /// Conversion of CyveZo fixed point value (short) to fractional value (double)
        /// </summary>
        /// <seealso cref="Conversions.SFix162Single"/>
        public static double FromFix(this short value)
        {
            // Inverse of ToFix(double); converting back and forth can differ from the input by
            // rounding.
            return Numeric.Conversions.SFix162Single(value);
        }

        /// <summary>
        /// Conversion of CyveZo fixed point value array (short) to fractional value array (double)
        /// </summary>
        /// <seealso cref="Conversions.SFix162Single"/>
        public static double[] FromFix(this short[] value)
        {
            // explixit parameter type specified to better understand how type is infered from the attribute
            return value.Select((short s) => Numeric.Conversions.SFix162Single(s)).ToArray();
        }

        /// <summary>
        /// Inverse of ToUFix.
        /// </summary>
        public static double FromUFix(this ushort value)
        {
            return Numeric.Conversions.UFix162Single(value);
        }

        /// <summary>
        /// Conversion of CyveZo fixed point N_N value (short) to fractional value (double)
        /// </summary>
        /// <seealso cref="Conversions.SFix16_N_N2Single"/>
        public static double FromFix(this short value, Numeric.Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            // The format passed here must be the same one used when encoding, or the scale will be
            // wrong.
            return Numeric.Conversions.SFix16_N_N2Single(fixPointNumberFormat, value);
        }

        /// <summary>
        /// Conversion of CyveZo 32 bit fixed point value (int) to fractional value (double)
        /// </summary>
        /// <seealso cref="Conversions.SFix322Double"/>
        public static double FromLFix(this int value)
        {
            // Inverse of ToLFix.
            return Numeric.Conversions.SFix322Double(value);
        }

        /// <summary>
        /// Conversion of decibels in dsp format to fractional decibel
        /// </summary>
        public static double FromDSPdB(this short value)
        {
            // Inverse of ToDSPdB.
            return Numeric.Conversions.DspDb2Db(value);
        }

        /// <summary>
        /// Conversion of CyveZo fixed point 1 and 0 (short) to bool
        /// </summary>
        /// <seealso cref="Conversions.DspSInt162CsBool"/>
        public static bool FromBool(this short value)
        {
            // Inverse of ToBool.
            return Numeric.Conversions.DspSInt162CsBool(value);
        }


        #endregion

        #endregion
    }
}
