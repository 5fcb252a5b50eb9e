using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;
	/// <summary>
	/// A 2-byte stored value. Values from 5 to 20 are not defined.
	/// </summary>
	public enum THICondition : short
	{     
		HC_Unknown =   0,
		HC_NoCondition = 1,
		HC_UnAided = 2,
		HC_Aided1  = 3,
		HC_Aided2  = 4,
		HC_User1   = 21,
		HC_User2   = 22,
		HC_User3   = 23
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct THIDevDataFmt100
	{
		/// <summary>
		/// ByValTStr counts the terminator inside SizeConst, so 41 bytes hold at most 40
		/// characters. The same holds for the 61, 21 and 11 byte fields.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)]
		public string TypeName;
		public short DeviceCategory; // set to 'HearingInstrument'(2)
		public short VentType;       // set to fmtMldVent
		public short EarMoldForm;    // set to fmtMldEarMld
		public short SoundCanalType; // set to fmtMldCanalType
		public short BatteryType;    // set to fmtMldBattery
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 61)]
		public string EarMoldText;    //set to 60 chars
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
		public string SerialNumber;  // set to 20 chars only in package
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
		public string Reserved;
	}
