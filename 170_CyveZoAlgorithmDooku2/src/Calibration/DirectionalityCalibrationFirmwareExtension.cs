/*
 * Reads and writes named calibration variables on a hearing instrument over a channel, as
 * extensions on a read-only symbol dictionary. Every getter goes through GetValue, which reads the
 * symbol from the device before returning its Value. Every setter goes through SetValue, which
 * stores the Value and writes it straight back. Each call is therefore one device transfer and
 * never returns a value cached from an earlier call. Vector symbols pass through FromFix48 or
 * ToFix48 with a scale of 2^24 applied in opposite directions, so a get undoes the scaling of a
 * set.
 */
using System;
using System.Collections.Generic;
using CyveZo.Algorithm.Core;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Each symbol name used below must be a key in the dictionary; no method checks for it before
    /// the lookup.
    /// </summary>
    public static class DirectionalityCalibrationFirmwareExtension
    {
        /// <summary>
        /// Reads the same symbol, iadcal_enable_pc, as GetEnablePc, so both getters and both
        /// setters for it address one device variable.
        /// </summary>
        public static short GetCalibrationEnableEnd(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("iadcal_enable_pc", channel);
        }

        public static void SetCalibrationEnableEnd(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("iadcal_enable_pc", value, channel);
        }

        public static short GetBitShiftMax(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("bitshift_max", channel);
        }

        public static void SetBitShiftMax(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("bitshift_max", value, channel);
        }

        public static short GetBitShiftAll(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("global_bitshift", channel);
        }

        public static void SetBitShiftAll(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("global_bitshift", value, channel);
        }

        public static short GetRounds(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("iadcal_rounds", channel);
        }

        public static void SetRounds(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("iadcal_rounds", value, channel);
        }

        public static void SetFrontMicDelay(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("front_mic_delay", value, channel);
        }

        public static void SetProgramReset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("iadcal_PrgReset", value, channel);
        }

        public static void  SetMeasurementTime(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("iadcal_measurementtime_seconds", value, channel);
        }

        /// <summary>
        /// Reads the FmmEnable symbol that SetFmmEnable writes, as a short, and converts it with
        /// FromBool.
        /// </summary>
        public static bool GetRearFmmEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("FmmEnable", channel).FromBool();
        }

        /// <summary>
        /// SetValue&lt;short&gt; unboxes its object argument as short, so ToBool must yield a short
        /// here; any other boxed type makes that cast throw InvalidCastException.
        /// </summary>
        public static void SetFmmEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, bool value, Channel channel)
        {
            variableSymbols.SetValue<short>("FmmEnable",value.ToBool(), channel);
        }

        public static void SetFrmFilter(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, int[] coeffs, Channel channel)
        {
            variableSymbols.SetValue<int[]>("frm_filter", coeffs, channel);
        }

        public static void SetAppDownloaded(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, bool value, Channel channel)
        {
            variableSymbols.SetValue<short>("osAppDownLoaded", value.ToBool(), channel);
        }

        public static short GetProgramReset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("iadcal_PrgReset", channel);
        }

        /// <summary>
        /// The cast to Vector applies to the FromFix48 result, and the multiplication comes after
        /// it. The values are scaled up by 2^24 (16777216): an entry that FromFix48 turns into 0.5
        /// is returned as 8388608.
        /// </summary>
        public static Vector GetMagState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_MAG_state", channel).FromFix48() * Math.Pow(2, 24);
        }

        /// <summary>
        /// Divides by 2^24 before ToFix48, the inverse of GetMagState: a component of 8388608
        /// reaches ToFix48 as 0.5. Every state and FFT accessor below uses the same pair of
        /// scalings.
        /// </summary>
        public static void SetMagState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_MAG_state", val.ToFix48(),channel);
        }

        public static Vector GetRepState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_REP_state", channel).FromFix48() * Math.Pow(2, 24);
        }

        public static void SetRepState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_REP_state", val.ToFix48(), channel);
        }

        /// <summary>
        /// Reads the symbol iadcal_IMP_state; SetImgState writes that same symbol.
        /// </summary>
        public static Vector GetImgState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_IMP_state", channel).FromFix48() * Math.Pow(2, 24);
        }

        public static void SetImgState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_IMP_state", val.ToFix48(), channel);
        }

        public static Vector GetFftFRe(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_fftFRe", channel).FromFix48() * Math.Pow(2, 24);
        }

        public static void SetFftFRe(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_fftFRe", val.ToFix48(), channel);
        }

        public static Vector GetFftFIm(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_fftFIm", channel).FromFix48() * Math.Pow(2, 24);
        }

        public static void SetFftFIm(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_fftFIm", val.ToFix48(), channel);
        }

        public static Vector GetDirFiltersState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)variableSymbols.GetValue<long[]>("iadcal_DIRFILTERS_state", channel).FromFix48() * Math.Pow(2, 24);
        }

        public static void SetDirFiltersState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            var val = value / Math.Pow(2, 24);
            variableSymbols.SetValue<long[]>("iadcal_DIRFILTERS_state", val.ToFix48(), channel);
        }

        /// <summary>
        /// Same symbol and type as GetCalibrationEnableEnd.
        /// </summary>
        public static short GetEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<short>("iadcal_enable_pc", channel);
        }

        public static void SetEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            variableSymbols.SetValue<short>("iadcal_enable_pc", value, channel);
        }

        /// <summary>
        /// Both counters are read as int, so the symbol's Value must hold a boxed int; the unboxing
        /// cast in GetValue throws for any other type, such as a boxed short.
        /// </summary>
        public static  int GetBlockCounter(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<int>("iadcal_BlkCounter", channel);
        }

        public static int GetBlockResetCounter(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return variableSymbols.GetValue<int>("iadcal_BlkResetCount", channel);
        }

        /// <summary>
        /// Value is assigned before Write so that the write carries the new value. The cast
        /// (T)value unboxes, so value must box exactly T: a short argument works for T = short, but
        /// a boxed int does not. Unlike GetValue this is internal, so other code in the assembly
        /// can also write symbols through it.
        /// </summary>
        internal static void SetValue<T>(this IDictionary<string, VariableSymbol> variableSymbols, string prop, object value, Channel channel)
        {
            variableSymbols[prop].Value = (T) value;
            variableSymbols[prop].Write(channel);
        }

        /// <summary>
        /// Read runs on every call, so the result reflects the instrument at that moment rather
        /// than an earlier access.
        /// </summary>
        private static T GetValue<T>(this IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel)
        {
            variableSymbols[prop].Read(channel); 
            return (T) variableSymbols[prop].Value;
        }
    }
}
