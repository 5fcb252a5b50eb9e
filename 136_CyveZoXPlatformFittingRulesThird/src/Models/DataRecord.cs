/*
 * Mirrors a native record of a fixed 41-char buffer and ten shorts, passed by reference to the DSL
 * routines.
 */
using System.Runtime.InteropServices;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native.Models;

public struct DataRecord
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 41)]
    public char[] Conversion; //	41 - pchar
    
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
    public short[] Values;    //  10 - small int

    /// <summary>
    /// Pass 41 and 10 so the arrays match the SizeConst lengths.
    /// </summary>
    public DataRecord(int conversionSize, int valueSize)
    {
        Conversion = new char[conversionSize];
        Values = new short[valueSize];
    }
}
