using System;
using System.Runtime.InteropServices;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native.Common;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native.Models;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native;

/// <summary>
/// Static P/Invoke surface over the DSL engine. The *Helper methods call the engine, then repair a
/// non-positive last point in every output curve, and pass the engine's return code back unchanged.
/// </summary>
public static class DslWrapperNative
{
    /// <summary>
    /// No CallingConvention is given, so the platform default (Winapi) applies. This differs from
    /// the explicit Cdecl used for the Fuse DSL5 wrapper.
    /// </summary>
    [DllImport(Constants.DslDllFile)]
    public static extern int CalcThreshold(
        short MonthsOld,                         //  (in) Subject age
        short XducerType,                        //  (in) Reference transducer
        short XformType,                         //  (in) Test device transducer
        short HAType,                            //  (in) Test Fitting
        short HAXformType,                       //  (in) Test HA transducer
        ref DataRecord THorLDL,                  //  (out) Unaided threshold dB HL
        ref DataRecord HLToSPLUnCorr,            //  (out) Conversion factor - HL
                                                 //	to SPL
        ref DataRecord RETo2ccUnCorr,            //  (out) Conversion factor - RE
                                                 //	to 2cc
        ref DataRecord ReOMin,                   //  (out) HA output @ input LTASS
        ref DataRecord CoupMap);                 //  (out) HA output - 2cc - @
                                                 //	input LTASS

    [DllImport(Constants.DslDllFile)]
    public static extern int CalcOutput(
        short MonthsOld,     // (in) Subject age
        short HAType,        // (in) Test Fitting
        short HAXformType,   // (in) Test HA transducer
        short PrescType,     // (in) Prescriptive formula selection
        short LtassType,     // (in) LTASS curve type
        short IDRType,       // (in) IDR
        short CTType,        // (in) Wideband CT algorithm type
        ref DataRecord InputLevel,  // (out) Input level
        ref DataRecord Expo,        // (out) External Pressure Output Level
        ref DataRecord RETo2ccXform,// (out) REAR-to-2cc transform
        ref DataRecord ReOMin,      // (out) HA output @ input LTASS
        ref DataRecord ReOmax,      // (out) HA output @ input 90 dB
        ref DataRecord ReUL,        // (out) RE Unaided upper limit (RECRUIT)
        ref DataRecord ReOut,       // (out) Target - RE
        ref DataRecord CoupOut);    //  (out) Target - 2cc

    /// <summary>
    /// Fills the four records in place. Call CalcUpperLimitHelper instead if the last-point repair
    /// is wanted.
    /// </summary>
    [DllImport(Constants.DslDllFile)]
    public static extern int CalcUpperLimit(
        short MonthsOld,     //  (in) Subject age
        short XducerType,    //  (in) reference transducer
        short HAType,        //  (in) Test fitting
        short HAXformType,   //  (in) Test HA transducer
        ref DataRecord ReMap,       // (out) HA output @ input 90 dB
        ref DataRecord RETo2ccUnCorr,// (out) RE-2cc uncorrection
        ref DataRecord ReUL,         //  (out) RE unaided upper limit (RECRUIT)
        ref DataRecord CoupUL);      //  (out) HA output - 2cc (RECRUIT)

    /// <summary>
    /// Returns the LTASS curve selected by LTass in Spectrum.Values. GetSpeechSpectrumHelper adds
    /// the last-point repair.
    /// </summary>
    [DllImport(Constants.DslDllFile)]
    public static extern int GetSpeechSpectrum(
        short LTass,             // type of long-term average speech spectrum
        ref DataRecord Spectrum  //  (out) Pressure level of LTASS
    );


    /// <summary>
    /// Same contract as CalcThreshold, plus a last-point repair on each of the five output records.
    /// </summary>
    public static int CalcThresholdHelper(
        short MonthsOld,                         //  (in) Subject age
        short XducerType,                        //  (in) Reference transducer
        short XformType,                         //  (in) Test device transducer
        short HAType,                            //  (in) Test Fitting
        short HAXformType,                       //  (in) Test HA transducer
        ref DataRecord THorLDL,                  //  (out) Unaided threshold dB HL
        ref DataRecord HLToSPLUnCorr,            //  (out) Conversion factor - HL
                                                 //	to SPL
        ref DataRecord RETo2ccUnCorr,            //  (out) Conversion factor - RE
                                                 //	to 2cc
        ref DataRecord ReOMin,                   //  (out) HA output @ input LTASS
        ref DataRecord CoupMap)
    {
        // The return code is not inspected here. The repair below runs even when the engine
        // reports a failure, and the code is then returned as is.
        var calcThresholdResult = CalcThreshold(
            MonthsOld, XducerType, XformType, HAType, HAXformType, 
            ref THorLDL, ref HLToSPLUnCorr, ref RETo2ccUnCorr, ref ReOMin, ref CoupMap);
        
        // DataRecord is a struct, but Values is an array reference. Repairing it here changes the
        // caller's record through the ref parameter.
        ValidateLastPoint(THorLDL.Values);
        ValidateLastPoint(HLToSPLUnCorr.Values);
        ValidateLastPoint(RETo2ccUnCorr.Values);
        ValidateLastPoint(ReOMin.Values);
        ValidateLastPoint(CoupMap.Values);

        return calcThresholdResult;
    }

    /// <summary>
    /// Same contract as CalcUpperLimit, plus a last-point repair on each of the four output
    /// records.
    /// </summary>
    public static int CalcUpperLimitHelper(
        short MonthsOld,     //  (in) Subject age
        short XducerType,    //  (in) reference transducer
        short HAType,        //  (in) Test fitting
        short HAXformType,   //  (in) Test HA transducer
        
        ref DataRecord ReMap,       // (out) HA output @ input 90 dB
        ref DataRecord RETo2ccUnCorr,// (out) RE-2cc uncorrection
        ref DataRecord ReUL,         //  (out) RE unaided upper limit (RECRUIT)
        ref DataRecord CoupUL)       //  (out) HA output - 2cc (RECRUIT)
    {
        // As in the other helpers, the result code does not gate the repair steps that follow.
        var calcUpperLimitResult = CalcUpperLimit(MonthsOld, XducerType, HAType, HAXformType, ref ReMap, 
            ref RETo2ccUnCorr, ref ReUL, ref CoupUL);
        
        // Each record is repaired on its own, so the order of these calls does not affect the
        // results.
        ValidateLastPoint(CoupUL.Values);
        ValidateLastPoint(ReUL.Values);
        ValidateLastPoint(RETo2ccUnCorr.Values);
        ValidateLastPoint(ReMap.Values);

        return calcUpperLimitResult;
    }

    /// <summary>
    /// Same contract as GetSpeechSpectrum, plus a last-point repair on the returned spectrum.
    /// </summary>
    public static int GetSpeechSpectrumHelper(
        short LTass,             // type of long-term average speech spectrum
        ref DataRecord Spectrum  //  (out) Pressure level of LTASS
    )
    {
        // Spectrum must arrive with Values allocated, for example through new DataRecord(41, 10),
        // or marshalling has no array to fill.
        var getSpeechSpectrumResult = GetSpeechSpectrum(LTass, ref Spectrum);
        ValidateLastPoint(Spectrum.Values);
        return getSpeechSpectrumResult;
    }

    //  Each returned curve is checked at its last index. If the value there is not positive, it is
    //  extrapolated from the two points before it: data[last] = data[last - 1] + (data[last - 1] - data[last - 2]) / 2.
    public static int CalcOutputHelper(
        short MonthsOld,     // (in) Subject age
        short HAType,        // (in) Test Fitting
        short HAXformType,   // (in) Test HA transducer
        short PrescType,     // (in) Prescriptive formula selection
        short LtassType,     // (in) LTASS curve type
        short IDRType,       // (in) IDR
        short CTType,        // (in) Wideband CT algorithm type
        ref DataRecord InputLevel,  // (out) Input level
        ref DataRecord Expo,        // (out) External Pressure Output Level
        ref DataRecord RETo2ccXform,// (out) REAR-to-2cc transform
        ref DataRecord ReOMin,      // (out) HA output @ input LTASS
        ref DataRecord ReOmax,      // (out) HA output @ input 90 dB
        ref DataRecord ReUL,        // (out) RE Unaided upper limit (RECRUIT)
        ref DataRecord ReOut,       // (out) Target - RE
        ref DataRecord CoupOut)    //  (out) Target - 2cc
    {
        // Eight output records come back in place. Every one of them is repaired below, whatever
        // code the engine returned.
        var calcOutputResult = CalcOutput(MonthsOld, HAType, HAXformType, PrescType, LtassType, 
            IDRType, CTType, ref InputLevel, ref Expo, ref RETo2ccXform, ref ReOMin, 
            ref ReOmax, ref ReUL, ref ReOut, ref CoupOut);

        // A zero or negative last value is treated as missing and replaced by the estimate made in
        // ValidateLastPoint.
        ValidateLastPoint(InputLevel.Values);
        ValidateLastPoint(Expo.Values);
        ValidateLastPoint(RETo2ccXform.Values);
        ValidateLastPoint(ReOMin.Values);
        ValidateLastPoint(ReOmax.Values);
        ValidateLastPoint(ReUL.Values);
        ValidateLastPoint(ReOut.Values);
        ValidateLastPoint(CoupOut.Values);

        return calcOutputResult;
    }

    /// <summary>
    /// Replaces a non-positive last value with the previous value plus half the previous step.
    /// Example: ...40, 50, 0 gives 50 + (50 − 40) / 2 = 55. A positive last value is left
    /// untouched.
    /// </summary>
    internal static void ValidateLastPoint(short[] Values)
    {

        // A null array, such as one from a default DataRecord, or an empty array leaves nothing to
        // repair.
        if (Values == null || Values.Length == 0)
            return;

        var lastIndex = Values.Length - 1;

        // Only values of zero or below count as missing. A small positive value is kept even if it
        // looks out of line with its neighbours.
        if (Values[lastIndex] > 0)
            return;

        // This needs at least three values. With one or two values and a non-positive last point,
        // the indexing runs below zero and throws IndexOutOfRangeException.
        double tempDif = Values[lastIndex - 1] - Values[lastIndex - 2];
        // The step is halved, so the curve continues in the same direction but flattens. Example:
        // 40, 45, ? gives 45 + 2.5 = 47.5.
        double extrapolatedValue = Values[lastIndex - 1] + (tempDif / 2.0);
        // Math.Round defaults to round-half-to-even. So 47.5 becomes 48, and 48.5 (from 41, 46)
        // also becomes 48, not 49.
        Values[lastIndex] = (short)Math.Round(extrapolatedValue, 0);
    }
}
