/*
 * Declares the managed entry points into the FuseDSL5 wrapper library, every one a static extern
 * bound with the Cdecl calling convention. The Set calls hand the library scalars or whole curves
 * and return nothing. The Get and Generate calls write their results into double arrays that the
 * caller allocates. Arrays cross as pointers to their first element with no length, so each buffer
 * must already be large enough for what the library writes. The class itself holds no state and
 * enforces no call order.
 */
using System.Runtime.InteropServices;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native.Common;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native;

public class FuseDsl5WrapperNative
{
    /// <summary>
    /// Age is a double here, whereas the DSL imports take whole months as a short, so fractional
    /// months pass through unchanged.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAge(double AgeinMonths);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBinaural(short Binaural);   //0 Monaural, //1 Binaural LeftEase, 2 Binaural RightEase

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetCircuitType(int CircuitType);  // 0 RECEASE, 1 FullMapping, 2 RECDMode

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetClientType(int ClientType);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetTransducerType(int Transducer);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHiStyle(int HiStyle);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetProgramType(short ProgramType); // 0 Linear, 1 Compressive, 2 Adaptive

    /// <summary>
    /// GetEstimatedREUG receives its own procedure type argument, so the value set here and the one
    /// passed there can differ between calls.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetREUGProcedureType(short ReugProcedureType);
    // 0  Estimated, 1 Measured

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetRECDProcedureType(short RecdProcedureType); // 0 Estimated, 1 Measured

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetVerificationOutputFormat(short verificationFormat);
    // 8PF - 8Pascals, 1dB/m, 0 - NA

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern  void GetEstimatedRECD(double[] EstimatedRecd, short RecdProcedureType);
    
    /// <summary>
    /// Blittable double arrays are pinned rather than copied, so values the library writes appear
    /// directly in the caller's array.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetEstimatedREUG(double[] EstimatedReug, short ReugProcedureType);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetEstimatedUCL(double[] ucl);

    /// <summary>
    /// Input level and verification signal are 16-bit shorts, and the same trio of arguments recurs
    /// in GenerateMPO, Generate2ccCouplerGain and GenerateREARTargetCurvesByInputLevel.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GenerateTargetCurvesByInputLevel(double[] target, short shInputLevel, short verificationSignal);


    /// <summary>
    /// Threshold input goes in through this array, while the threshold getters further down return
    /// data through their own caller-supplied buffers.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetThresholdData(double[] ThresholdData);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GenerateMPO(double[] MPO, short shInputLevel, short verificationSignal);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetBctData(double[] BctData);

    /// <summary>
    /// Takes the upper-limit curve in the same caller-sized array form that the UCL getters fill.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetUpperLimitData(double[] ucl);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetMeasuredREUGData(double[] MeasuredREUG);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetnHLeHLData(double[] nHLToeHL);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetMeasuredRECDData(double[] MeasuredRECD); 


    /// <summary>
    /// The entry point name comes from the method name, so this spelling, and that of the other
    /// Threasold methods, must match the library export exactly.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetAdjustedUpperLimit(double[] ucl);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetAdjustedThreasold(double[] ThresholdData);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetMeasuredIn(short measuredIn);

    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetThreasoldsIndbSPL(double[] ThresholdData);



    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void Generate2ccCouplerGain(double[] target, short shInputLevel, short verificationSignal);


    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GenerateREARTargetCurvesByInputLevel(double[] target, short shInputLevel, short verificationSignal);

    /// <summary>
    /// The 2cc threshold and UCL getters follow the same caller-allocated buffer rule as their
    /// non-2cc counterparts.
    /// </summary>
    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void Get2ccThreasoldsIndbSPL(double[] ThresholdData); 


    [DllImport(Constants.FuseDsl5WrapperDllFile, CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetEstimated2ccUCL(double[] ucl);
}
