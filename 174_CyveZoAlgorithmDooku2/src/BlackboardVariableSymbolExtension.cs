using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
    public static class BlackboardVariableSymbolExtension
    {
         public static short GetFrmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "p_frm_coeff", channel);
        }
        public static Vector GetFrmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            // The pointer read here is compared with the symbol's Address, which this method does
            // not read from the channel. When they are equal, "frm_filter" is read; otherwise
            // "fmm_filter_direct" is read.
            return variableSymbols.GetFrmCoefficientsAddress(channel) == variableSymbols["frm_filter"].Address ?
                GetValue<int[]>(variableSymbols, "frm_filter", channel).FromFix24() :
                GetValue<int[]>(variableSymbols, "fmm_filter_direct", channel).FromFix24();
        }

        public static short GetRearFmmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "p_fmm_coeff_rear", channel);
        }
        public static Vector GetRearFmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            // Chooses the buffer the same way as GetFrmCoefficients, using "fmm_filter_rear" in
            // place of "frm_filter".
            return variableSymbols.GetRearFmmCoefficientsAddress(channel) == variableSymbols["fmm_filter_rear"].Address ?
                GetValue<int[]>(variableSymbols, "fmm_filter_rear", channel).FromFix24() :
                GetValue<int[]>(variableSymbols, "fmm_filter_direct", channel).FromFix24();
        }
        public static bool GetRearFmmEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            // Any nonzero value of the rear pointer counts as enabled. A zero pointer gives false.
            return (variableSymbols.GetRearFmmCoefficientsAddress(channel) != 0);
        }

        public static short GetCh3FmmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "p_fmm_coeff_ch3", channel);
        }
        public static Vector GetCh3FmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<int[]>(variableSymbols, "fmm_filter_ch3", channel).FromFix24();
        }

        public static short GetBootIndicator(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "VX_BootIndicator", channel);
        }

        public static short GetCurrentReceiverIndex(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel)
        {
            return GetValue<short>(variableSymbol, "CurrentReceiverIndex", channel);
        }

        public static Vector GetInitGainBuffer(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel)
        {
            return GetValue<short[]>(variableSymbol, "initgainBuffer", channel).FromDSPdB();
        }

        public static short GetInSituToneDuration(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "insitu_duration", channel);
        }

        public static void SetOsIfAdlReset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "osIfAdlReset", value, channel);
        }

        public static string SetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, object value, Channel channel, string printFormat = "")
        {
            // The (T) cast unboxes the value, so the boxed type must match T exactly. For example,
            // a boxed int with T = short throws InvalidCastException, and nothing is written.
            variableSymbols[prop].Value = (T)value;
            // Write runs only after Value is assigned, so the channel receives the new value.
            variableSymbols[prop].Write(channel);

            // The text uses the caller's object, not the value read back from the device.
            return $"{prop} = {value.ToDocString(printFormat)}";
        }

        public static T GetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel)
        {
            // Read runs first, so Value reflects the channel rather than an earlier cached value.
            variableSymbols[prop].Read(channel);
            return (T)variableSymbols[prop].Value;
        }

        public static T GetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, int index, Channel channel)
        {
            variableSymbols[prop].Read(channel);
            // The whole array is read, and then one element is taken with Array.GetValue. An index
            // outside the array throws.
            return (T)((Array)variableSymbols[prop].Value).GetValue(index);
        }

        public static long[] GetValue(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel, int length)
        {
            var variableSymbol = variableSymbols[prop];
            var result = new long[length];
            // Reads length words straight into a new buffer, using the symbol's MemorySpace name
            // and Address. It does not update the symbol's Value.
            channel.Read(variableSymbol.MemorySpace.ToString(), variableSymbol.Address, result, 0, length);

            return result;
        }

        private static string ToDocString(this object value, string format)
        {
            switch (value)
            {
                case string x: return x;
                // With a non-empty format, a short is converted with FromFix16 before formatting,
                // and an int with FromFix24. With an empty format, the raw integer is printed.
                // Both use the invariant culture.
                case short x: return format != ""
                    ? x.FromFix16().ToString(format, System.Globalization.CultureInfo.InvariantCulture)
                    : x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case int x: return format != ""
                    ? x.FromFix24().ToString(format, System.Globalization.CultureInfo.InvariantCulture)
                    : x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case double x: return x.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case Vector x: return x.ToMatlabString();
                case double[] x: return ((Vector)x).ToMatlabString();
                // Integer arrays are widened to double so they can be printed as a Vector.
                case int[] x: return ((Vector)x.Select(Convert.ToDouble).ToArray()).ToMatlabString();
                case short[] x: return ((Vector)x.Select(Convert.ToDouble).ToArray()).ToMatlabString();
                // Any other type, such as long or bool, produces an empty string.
                default: return string.Empty;
            }
        }
    }
}
