using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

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
