/*         
==============================================================================
                               T200 Strucures  
==============================================================================
*/
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// Packed attack and release measurement laid out as the condition, a level step short, then the
/// attack curve and the release curve, each a full TARCurve.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TARMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.I2)]
    public short LevelStep;
    [MarshalAs(UnmanagedType.Struct)]
    public TARCurve AttackCrv;
    [MarshalAs(UnmanagedType.Struct)]
    public TARCurve ReleaseCrv;
}

/// <summary>
/// The 256 single-short output points take 512 bytes, and the three trailing shorts bring each
/// curve to 518 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TARCurve
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public TARMeasPoint[] Curve;
    [MarshalAs(UnmanagedType.I2)]
    public short Result;
    [MarshalAs(UnmanagedType.I2)]
    public short Resolution;
    [MarshalAs(UnmanagedType.I2)]
    public short Predelay;
}

/// <summary>
/// Each point stores only an output value, with no frequency or time field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TARMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Output;
}
