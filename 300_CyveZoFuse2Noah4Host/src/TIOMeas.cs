/*
 * Packed input-output measurement holding the condition, level step, warble depth and rate, then
 * 169 inline curve points.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TIOMeas
{
    [MarshalAs(UnmanagedType.Struct)]
    public TRHMeasCond MeasCond;
    public short LevelStep;
    [MarshalAs(UnmanagedType.I2)]
    public short WarbleDepth;
    [MarshalAs(UnmanagedType.I2)]
    public short WarbleFreq;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
    public TIOMeasPoint[] IOCurve;
}
