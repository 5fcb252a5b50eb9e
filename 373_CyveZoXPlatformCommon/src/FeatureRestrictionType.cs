using System;

namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Every member is a single bit except NeedsTelorDai, which is NeedsTelcoil | NeedsDAI.
	/// </summary>
	[Flags]
	public enum FeatureRestrictionType
	{
		NoRestriction = 0x00000000,
		NeedsWireless = 0x00000001,
		NeedsTelcoil = 0x00000002,
		NeedsDAI = 0x00000004,
		/// <summary>
		/// Its value is 6 = 2 | 4; a check with HasFlag passes only when both bits are set, so test
		/// "either" with an AND against 6 being nonzero.
		/// </summary>
		NeedsTelorDai = 0x00000006,
		NeedsVC = 0x00000008,
		NeedsDualMicrophone = 0x00000010,
		NeedsTSG = 0x00000020,
		NeedsBinauralFitting = 0x00000040,
		NeedsBLESupport = 0x00000080,
		NeedsEVFTSupport = 0x00000100,
		NeedsMultiButton = 0x00000200,
        NeedsAutoPhoneSupport = 0x00000400,
		NeedsEar2EarSupport = 0x00000800,
		NeedsStreaming = 0x00001000,
		NeedsSatisfy = 0x00002000,
		NeedsTSGNatualSounds = 0x00004000,
		NeedsLEDSupport = 0x00008000,
		NeedsBlueToothBridge = 0x00010000,
		NeedsBLEStreaming = 0x00020000,
		/// <summary>
		/// New flags must take the next free single bit; 0x10000000 is the next unused one.
		/// </summary>
		NeedsUPReciever = 0x00040000,
		NeedsLongPushEvents = 0x00080000,
        NeedsProductSupport = 0x00100000,
		NeedsRechargeable = 0x00200000,
		NeedsMaRIE = 0x00400000,
		NeedsActiveVentSupport = 0x00800000,
		NeedsCrosBiCrosSupport = 0x01000000,
		NeedsToPushToAssign = 0x02000000,
		NeedsAccelerometer = 0x04000000,
		NeedsHandsFree = 0x08000000,
	}
}
