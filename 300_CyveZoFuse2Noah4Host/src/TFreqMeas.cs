/*
 * Packed frequency measurement made of a condition followed by 169 inline points of frequency,
 * input and output shorts, 6 bytes each and 1014 bytes in all.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TFreqMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TFreqMeasPoint[] FreqCrv;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TFreqMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Freq;
    [MarshalAs(UnmanagedType.I2)]
    public short Input;
    [MarshalAs(UnmanagedType.I2)]
    public short Output;
}
