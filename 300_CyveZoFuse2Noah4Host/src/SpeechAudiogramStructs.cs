using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// One tone point, 10 bytes: test and masking frequency and intensity (tenths of a dB) and the
/// point's status. -32767 marks no value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TTonePoint
{
    public short Freq1;
    public short Intensity1;
    public short Freq2;
    public short Intensity2;
    public TPointStatus Status;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TStengerAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TTonePoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TStengerAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TTonePoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSiSiPoint
{
    public short Freq1;
    public short Intensity1;
    public short Freq2;
    public short Intensity2;
    public short ModSize;
    public short NoOfHits;
    public short NoOfIncrements;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSiSiAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSiSiPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSiSiAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSiSiPoint[] Curve;
}

/// <summary>
/// One speech point, 8 bytes: intensities (tenths of a dB), score in hundredths of a percent and
/// the number of words presented.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechPoint
{
    public short Intensity1;
    public short Intensity2;
    public short ScorePct;
    public short Words;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechDLAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechDLAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechSRTAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechSRTAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechMCLAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechMCLAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechUCLAudiogram
{
    public TMeasureMentCondition MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TSpeechPoint[] Curve;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TSpeechUCLAudiogram200
{
    public TMeasureMentCondition200 MeasCondition;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TSpeechPoint[] Curve;
}

/// <summary>
/// Who measured and with what: length-prefixed 81-character texts and the last calibration date.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TMeasurementNotes
{
    public ushort LenMakeModel;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)]
    public string MakeModel;
    public ushort LenSerialNo;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)]
    public string SerialNo;
    public TNOAHDateAndTime DateOfLastCalibration;
    public ushort LenTestMethod;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)]
    public string TestMethod;
    public ushort LenTestReliability;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)]
    public string TestReliability;
}

/// <summary>
/// A date in ISO 8601 basic format (UTC) and the local time difference (+HH:MM).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TNOAHDateAndTime
{
    public ushort LenDateAndTime;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
    public string DateAndTime;
    public ushort LenTimeDifferential;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
    public string TimeDifferential;
}

/// <summary>
/// The pure-tone averages chosen for each ear.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TToneAvgCalcValues
{
    public TToneAvg LeftEar1;
    public TToneAvg LeftEar2;
    public TToneAvg RightEar1;
    public TToneAvg RightEar2;
}
