/*
 * Wraps named firmware variables on a device channel in typed get and set extension methods used
 * during calibration. Every public method passes a fixed symbol name to one of two private
 * helpers. GetValue reads the symbol from the device over the channel and then returns its Value.
 * SetValue stores the value into the symbol and then writes it to the device. Scalars travel as
 * short or int, with flags carried as short, while state and FFT arrays travel as long arrays that
 * are converted to and from vectors and scaled by 2^24.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    /// <summary>
    /// Contains calibration firmware specific simplified get/set extension methods.
    ///
    /// Example of use:
    /// using CyveZo.Algorithm.Dooku1.Calibration;
    /// channel...
    /// short enableValue = channel.SelectApplication().VariableSymbols.GetCalibrationEnableEnd(channel);
    /// channel.SelectApplication().VariableSymbols.SetCalibrationEnableEnd(1, channel);
    /// </summary>
    public static class CalibrationFirmware
    {
        // get/set methods
        public static short GetCalibrationEnableEnd(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            // Reads the same symbol as GetEnablePc, so both getters return the same device value.
            return GetValue<short>(variableSymbols, "iadcal_enable_pc", channel);
        }

        /// <summary>
        /// Writes the same symbol as SetEnablePc; the short is boxed on the way in and SetValue
        /// unboxes it back to short, so the type matches exactly.
        /// </summary>
        public static void SetCalibrationEnableEnd(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "iadcal_enable_pc", value, channel);
        }

        /// <summary>
        /// Each call triggers a fresh device read through GetValue, so nothing is cached between
        /// calls.
        /// </summary>
        public static short GetBitShiftMax(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "bitshift_max", channel);
        }
        public static void SetBitShiftMax(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "bitshift_max", value, channel);
        }

        public static short GetBitShiftAll(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "global_bitshift", channel);
        }

        public static void SetBitShiftAll(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "global_bitshift", value, channel);
        }

        public static short GetRounds(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "iadcal_rounds", channel);
        }
        public static void SetRounds(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "iadcal_rounds", value, channel);
        }

        /// <summary>
        /// Only a setter exists for this symbol; this class has no matching read.
        /// </summary>
        public static void SetFrontMicDelay(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "front_mic_delay", value, channel);
        }

        public static void SetProgramReset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "iadcal_PrgReset", value, channel);
        }

        public static void SetMeasurementTime(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "iadcal_measurementtime_seconds", value, channel);
        }

        /// <summary>
        /// The device holds the flag as a short, and FromBool turns that short into the returned
        /// bool.
        /// </summary>
        public static bool GetFmmEnable(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "FmmEnable", channel).FromBool();
        }
        /// <summary>
        /// SetValue&lt;short&gt; unboxes its object argument as short, so the result of ToBool must
        /// be a boxed short or the cast throws InvalidCastException.
        /// </summary>
        public static void SetFmmEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, bool value, Channel channel)
        {
            SetValue<short>(variableSymbols, "FmmEnable", value.ToBool(), channel);
        }

        public static void SetAppDownloaded(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, bool value, Channel channel)
        {
            SetValue<short>(variableSymbols, "osAppDownLoaded", value.ToBool(), channel);
        }

        /// <summary>
        /// Reads back the symbol that SetProgramReset writes.
        /// </summary>
        public static short GetProgramReset(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "iadcal_PrgReset", channel);
        }
       
        /// <summary>
        /// The raw long array goes through FromFix48, is cast to Vector and multiplied by 2^24
        /// (16777216); for example, an element that FromFix48 yields as 0.5 is returned as 8388608.
        /// </summary>
        public static Vector GetMagState(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_MAG_state", channel).FromFix48() * Math.Pow(2, 24);
        }
        /// <summary>
        /// Vector setters take the channel before the value, unlike the scalar setters.
        /// </summary>
        public static void SetMagState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            // Dividing by 2^24 before ToFix48 undoes the scaling applied in GetMagState, so
            // 8388608 is written as the element 0.5 and a following get returns it at the same
            // scale.
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_MAG_state", destVal.ToFix48(), channel);
        }

        public static Vector GetRepState(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_REP_state", channel).FromFix48() * Math.Pow(2, 24);
        }
        public static void SetRepState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_REP_state", destVal.ToFix48(), channel);
        }

        public static Vector GetImgState(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_IMP_state", channel).FromFix48() * Math.Pow(2, 24);
        }
        public static void SetImgState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_IMP_state", destVal.ToFix48(), channel);
        }

        public static Vector GetFftFRe(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_fftFRe", channel).FromFix48() * Math.Pow(2, 24);
        }
        public static void SetFftFRe(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_fftFRe", destVal.ToFix48(), channel);
        }

        public static Vector GetFftFIm(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_fftFIm", channel).FromFix48() * Math.Pow(2, 24);
        }
        public static void SetFftFIm(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_fftFIm", destVal.ToFix48(), channel);
        }

        public static Vector GetDirFiltersState(this ReadOnlyDictionary<String, VariableSymbol> variableSymbols, Channel channel)
        {
            return (Vector)GetValue<long[]>(variableSymbols, "iadcal_DIRFILTERS_state", channel).FromFix48() * Math.Pow(2, 24);
        }
        public static void SetDirFiltersState(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel, Vector value)
        {
            Vector destVal = value / Math.Pow(2, 24);
            SetValue<long[]>(variableSymbols, "iadcal_DIRFILTERS_state", destVal.ToFix48(), channel);
        }

        /// <summary>
        /// Addresses the same symbol as GetCalibrationEnableEnd.
        /// </summary>
        public static short GetEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<short>(variableSymbols, "iadcal_enable_pc", channel);
        }

        public static void SetEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel)
        {
            SetValue<short>(variableSymbols, "iadcal_enable_pc", value, channel);
        }

        /// <summary>
        /// The block counter is read as int, unlike the short symbols above, and the unboxing cast
        /// in GetValue requires the symbol's Value to hold an int.
        /// </summary>
        public static int GetBlockCounter(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<int>(variableSymbols, "iadcal_BlkCounter", channel);
        }

        public static int GetBlockResetCounter(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel)
        {
            return GetValue<int>(variableSymbols, "iadcal_BlkResetCount", channel);
        }

        // Generic access functions
        private static void SetValue<T>(IDictionary<String, VariableSymbol> variableSymbols, String prop, Object value, Channel channel)
        {
            // Value is assigned before Write so that the write sends the new value. (T)value is an
            // unboxing cast and throws InvalidCastException when the boxed type is not exactly T,
            // for example an int passed for a short.
            variableSymbols[prop].Value = (T) value;
            variableSymbols[prop].Write(channel);
        }

        private static T GetValue<T>(IDictionary<String, VariableSymbol> variableSymbols, String prop, Channel channel)
        {
            // Read runs first so that Value holds the device's current contents rather than
            // whatever was last set or read locally; the cast then unboxes it to T.
            variableSymbols[prop].Read(channel);
            return (T) variableSymbols[prop].Value;
        }
    }
}
