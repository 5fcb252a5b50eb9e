using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;
	/// <summary>
	/// A tone audiogram is a condition header followed by exactly 24 tone points (250 Hz to 8 kHz).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TToneAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TTonePoint[] Curve;
 	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TToneAudiogram200
	{
		public TMeasureMentCondition200 MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
		public TTonePoint[] Curve;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct TABLBAudiogram
	{
		public TMeasureMentCondition MeasCondition;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
		public TTonePoint[] Curve;
	}

	/// <summary>
	/// The format-200 ABLB audiogram keeps the format-100 point type; only its condition header
	/// changes.
	/// </summary>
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
	/// A 2-byte stored value. User rules start at 100, and FR_Undefined uses the shared marker
	/// -32767.
	/// </summary>
	public enum TFittingRule_REM : short 
	{     
		FR_POGO    =  1,
		FR_POGOII   = 2,
		FR_NAL      = 3,
		FR_NALProf  = 4,
		FR_Berger   = 5,
		FR_HalfGain = 6,
		FR_ThirdGain = 7,
		FR_DSL       = 8,
		FR_LIBBY     = 9,
		FR_Byrne     = 10,
		FT_CoxMSU    = 11,
		FR_User1     = 100,
		FR_User2     = 101,
		FR_User3     = 102,
		FR_User4     = 103,
		FR_User5     = 104,
		FR_User6     = 105,
		FR_User7     = 106,
		FR_User8     = 107,
		FR_User9     = 108,
		FR_User10    = 109,
		FR_Undefined  =  -32767
	}

	
	/// <summary>
	/// Six shorts make 12 bytes per point, which sets the 50-point decay curve at 600 bytes.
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
