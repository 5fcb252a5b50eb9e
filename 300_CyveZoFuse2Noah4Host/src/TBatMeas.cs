/*
 * Packed battery-current measurement made of a condition followed by 169 inline points, each a
 * frequency and current short pair taking 4 bytes.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace CyveZo.Fuse2.Noah4Host;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TBatMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TBatMeasPoint[] BatCrv;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TBatMeasPoint
{
    [MarshalAs(UnmanagedType.I2)]
    public short Freq;

    [MarshalAs(UnmanagedType.I2)]
    public short Current;
}
