using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// The condition heading every real-ear and test-box measurement: test platform and device codes,
/// stimulus, battery, coupler use, measurement mode and kind. -32767 marks no value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TRHMeasCond
{
    [MarshalAs(UnmanagedType.I2)]
    public short ManufCode;
    [MarshalAs(UnmanagedType.I2)]
    public short DevTypeCode;
    [MarshalAs(UnmanagedType.I2)]
    public TSignalType_REM SignalType;
    [MarshalAs(UnmanagedType.I2)]
    public TSignalOutput_REM SignalOutput;
    [MarshalAs(UnmanagedType.I2)]
    public short SignalLevel;
    [MarshalAs(UnmanagedType.I2)]
    public short SignalFreq;
    [MarshalAs(UnmanagedType.I2)]
    public TBattType_REM BattType;
    [MarshalAs(UnmanagedType.I2)]
    public TBattPill_REM BattPill;
    [MarshalAs(UnmanagedType.I2)]
    public short BattVoltage;
    [MarshalAs(UnmanagedType.I2)]
    public short BattImp;
    [MarshalAs(UnmanagedType.I2)]
    public short UseRECoupler;
    [MarshalAs(UnmanagedType.I2)]
    public TMeasMode_REM MeasMode;
    [MarshalAs(UnmanagedType.I2)]
    public TMeasurement_REM Measurement;
}

/// <summary>
/// One real-ear session of a side: up to three targets, the unaided, open, insertion and aided
/// responses, input/output curves, distortion, occlusion and the RECD.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TRemData200
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public TTargetCurve[] Target;
    [MarshalAs(UnmanagedType.Struct)]
    public TFreqMeas REUR;
    [MarshalAs(UnmanagedType.Struct)]
    public TFreqMeas REOR;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public TFreqMeas[] REIR;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public TFreqMeas[] REAR;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public TIOMeas[] IOMeas;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public TTHDDistMeas[] HrmDistortion;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
    public TOcclMeas[] Occlusion;
    [MarshalAs(UnmanagedType.Struct)]
    public TRECMeas RECoupler;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTargetPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short TargetFreq;
    [MarshalAs(UnmanagedType.I2)]
    public short TargetGain;
}

/// <summary>
/// A target: how it was computed (rule, instrument, vent, coupler, level), 24 points and the rule's
/// name in ASCII.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTargetCurve
{
    [MarshalAs(UnmanagedType.I2)]
    public short ManufCode;
    [MarshalAs(UnmanagedType.I2)]
    public short DevTypeCode;
    [MarshalAs(UnmanagedType.I2)]
    public TFittingRule_REM FittingRule;
    [MarshalAs(UnmanagedType.I2)]
    public THIType_REM HIType;
    [MarshalAs(UnmanagedType.I2)]
    public short VentDiam;
    [MarshalAs(UnmanagedType.I2)]
    public short VentLen;
    [MarshalAs(UnmanagedType.I2)]
    public short ResGain;
    [MarshalAs(UnmanagedType.I2)]
    public TCouplerType_REM CouplerType;
    [MarshalAs(UnmanagedType.I2)]
    public short SignalLevel;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TTargetPoint[] Target;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
    public byte[] RuleName;
}

/// <summary>
/// The occlusion measurement: open-ear and occluded-ear responses.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TOcclMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TFreqMeasPoint[] OpenEarCrv;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TFreqMeasPoint[] OcclEarCrv;
}

/// <summary>
/// The real-ear to coupler difference.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TRECMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TFreqMeasPoint[] RECDCrv;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTHDDistMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Freq;
    [MarshalAs(UnmanagedType.I2)]
    public short Input;
    [MarshalAs(UnmanagedType.I2)]
    public short Output1Harm;
    [MarshalAs(UnmanagedType.I2)]
    public short Output2Harm;
    [MarshalAs(UnmanagedType.I2)]
    public short Output3Harm;
    [MarshalAs(UnmanagedType.I2)]
    public short THDPct;
}

/// <summary>
/// Harmonic distortion at 161 test frequencies.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTHDDistMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 161)]
    public TTHDDistMeasPoint[] DistCrv;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTIMDistMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Freq1;
    [MarshalAs(UnmanagedType.I2)]
    public short Freq2;
    [MarshalAs(UnmanagedType.I2)]
    public short Input1;
    [MarshalAs(UnmanagedType.I2)]
    public short Input2;
    [MarshalAs(UnmanagedType.I2)]
    public short Output1;
    [MarshalAs(UnmanagedType.I2)]
    public short Output2;
    [MarshalAs(UnmanagedType.I2)]
    public short OutputDif1;
    [MarshalAs(UnmanagedType.I2)]
    public short OutputDif2;
    [MarshalAs(UnmanagedType.I2)]
    public short TIMPct;
}

/// <summary>
/// Intermodulation distortion at 161 test points.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTIMDistMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 161)]
    public TTIMDistMeasPoint[] DistCrv;
}

/// <summary>
/// One input/output point of an IO curve, dB SPL.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct EIOMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Input;
    [MarshalAs(UnmanagedType.I2)]
    public short Output;
}

/// <summary>
/// The equivalent input noise of a test-box measurement, per frequency.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct EINMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TFreqMeasPoint[] FreqCrv;
}
