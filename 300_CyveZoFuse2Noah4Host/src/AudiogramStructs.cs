/*
 * Fixed-layout audiogram records for native interop, packed with no padding so field offsets
 * follow the byte stream exactly. Each kind comes as a pair that differs only in the condition
 * type, TMeasureMentCondition versus TMeasureMentCondition200, while curve type and length stay
 * the same. ABLB curves hold 192 tone points, DLI and DLF curves 24 points, and decay curves 50
 * points, each stored inline right after the condition.
 */
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TABLBAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		/// <summary>
		/// The 192 points are marshaled inline as part of the struct, not as a pointer to a
		/// separate buffer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
		public TTonePoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TABLBAudiogram200
	{
		public TMeasureMentCondition200 MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
		public TTonePoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDLIAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TDLIDLFPoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDLIAudiogram200
	{
		public TMeasureMentCondition200 MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TDLIDLFPoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDLFAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TDLIDLFPoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDLFAudiogram200
	{
		public TMeasureMentCondition200 MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TDLIDLFPoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDecayAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
		public TDecayPoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDecayAudiogram200
	{
		public TMeasureMentCondition200 MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
		public TDecayPoint[] Curve;
	}

	/// <summary>
	/// Six packed shorts make each point 12 bytes, so a 50-point decay curve takes 600 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDecayPoint
	{
		public short Freq1;          //Stimulus frequency 1
		public short Intensity1;     //Stimulus intensity 1
		public short Freq2;          //Stimulus frequency 2
		public short Intensity2;     //Stimulus intensity 2
		public short StartTimeSec;   // in Seconds
		public short EndTimeSec;     // in Seconds
	}
	/// <summary>
	/// Both the DLI and the DLF audiograms use this point type, and Status sits directly after the
	/// five shorts because packing adds no padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TDLIDLFPoint
	{
		public short Freq1;          //Stimulus frequency 1
		public short Intensity1;     //Stimulus intensity 1
		public short Freq2;          //Stimulus frequency 2
		public short Intensity2;     //Stimulus intensity 2
		public short ModSize;        //DL-I or DL-F in dB
		public TPointStatus Status;
	}
