/*
 * Packed session record that parallels TAudioSession100, keeping the same field order but using
 * the 200-variant audiogram types. Tone thresholds get 18 slots instead of six. Tone notes, speech
 * notes and tone average values are appended after the speech arrays.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TAudioSession200
{
    /// <summary>
    /// Because this array grows from 6 to 18 entries, every later field sits at a different offset
    /// than in the 100 layout.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public TToneAudiogram200[] ToneTHRAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TToneAudiogram200[] ToneMCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TToneAudiogram200[] ToneUCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TABLBAudiogram200[] ABLBAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TStengerAudiogram200[] StengerAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDLIAudiogram200[] DLIAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDLFAudiogram200[] DLFAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TSiSiAudiogram200[] SiSiAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDecayAudiogram200[] DecayAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechDLAudiogram200[] SpeechDLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechSRTAudiogram200[] SpeechSRTAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechMCLAudiogram200[] SpeechMCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechUCLAudiogram200[] SpeechUCLAudiogram;
    /// <summary>
    /// These three fields have no counterpart in TAudioSession100 and close the record.
    /// </summary>
    public TMeasurementNotes ToneNotes;
    public TMeasurementNotes SpeechNotes;
    public TToneAvgCalcValues ToneAvgCalcValues;
}
