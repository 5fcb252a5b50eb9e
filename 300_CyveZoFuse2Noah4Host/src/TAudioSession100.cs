/*
 * Packed session record that holds fixed-count arrays of each audiogram kind, laid inline in field
 * order. The counts are six each for tone threshold, MCL and UCL, one each for ABLB and Stenger,
 * two each for DLI, DLF, SiSi and decay, and twelve for each speech kind.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TAudioSession100
{
    /// <summary>
    /// Reordering or resizing any of these arrays shifts the offset of every field after it.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TToneAudiogram[] ToneTHRAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TToneAudiogram[] ToneMCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public TToneAudiogram[] ToneUCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TABLBAudiogram[] ABLBAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
    public TStengerAudiogram[] StengerAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDLIAudiogram[] DLIAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDLFAudiogram[] DLFAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TSiSiAudiogram[] SiSiAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TDecayAudiogram[] DecayAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechDLAudiogram[] SpeechDLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechSRTAudiogram[] SpeechSRTAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechMCLAudiogram[] SpeechMCLAudiogram;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public TSpeechUCLAudiogram[] SpeechUCLAudiogram;
}
