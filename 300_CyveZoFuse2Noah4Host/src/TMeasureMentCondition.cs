using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// The measurement condition that heads every audiometric curve of a format-100 session: two
/// channels (test and masking), 34 shorts, 68 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TMeasureMentCondition
{
    public TSignalType SignalType1;
    public TSignalType SignalType2;
    public short WarbleModFreq1;
    public short WarbleModFreq2;
    public short WarbleModSize1;
    public short WarbleModSize2;
    public TAUXParm AUXParm1;
    public TAUXParm AUXParm2;
    public TSignalOutput SignalOutput1;
    public TSignalOutput SignalOutput2;
    public TPresentType PresentType1;
    public TPresentType PresentType2;
    public short PulseModFreq1;
    public short PulseModFreq2;
    public short PulseDutyCycle1;
    public short PulseDutyCycle2;
    public short AMModSize1;
    public short AMModSize2;
    public short FMModSize1;
    public short FMModSize2;
    public short OnTime1;
    public short OnTime2;
    public short OffTime1;
    public short OffTime2;
    public short SiSiParm1;
    public short SiSiParm2;
    public TTransType TransType1;
    public TTransType TransType2;
    public TTransCalStand TransCalStand1;
    public TTransCalStand TransCalStand2;
    public TdBWeighting DBWeighting1;
    public TdBWeighting DBWeighting2;
    public THICondition Condition1;
    public THICondition Condition2;
}

/// <summary>
/// The format-200 measurement condition: the format-100 fields, then the speech threshold type
/// and four length-prefixed 32-character descriptions, 206 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TMeasureMentCondition200
{
    public TSignalType SignalType1;
    public TSignalType SignalType2;
    public short WarbleModFreq1;
    public short WarbleModFreq2;
    public short WarbleModSize1;
    public short WarbleModSize2;
    public TAUXParm AUXParm1;
    public TAUXParm AUXParm2;
    public TSignalOutput SignalOutput1;
    public TSignalOutput SignalOutput2;
    public TPresentType PresentType1;
    public TPresentType PresentType2;
    public short PulseModFreq1;
    public short PulseModFreq2;
    public short PulseDutyCycle1;
    public short PulseDutyCycle2;
    public short AMModSize1;
    public short AMModSize2;
    public short FMModSize1;
    public short FMModSize2;
    public short OnTime1;
    public short OnTime2;
    public short OffTime1;
    public short OffTime2;
    public short SiSiParm1;
    public short SiSiParm2;
    public TTransType TransType1;
    public TTransType TransType2;
    public TTransCalStand TransCalStand1;
    public TTransCalStand TransCalStand2;
    public TdBWeighting DBWeighting1;
    public TdBWeighting DBWeighting2;
    public THICondition Condition1;
    public THICondition Condition2;
    public TSpeechThresholdType SpeechThresType;
    public ushort LenTransDescr;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string TransDescr;
    public ushort LenHIDescr;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string HIDescr;
    public ushort LenAUXParmDescr;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string AUXParmDescr;
    public ushort LenWordListName;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string WordListName;
}
