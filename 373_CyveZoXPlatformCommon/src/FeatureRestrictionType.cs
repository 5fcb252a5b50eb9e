/*
 * Restrictions that decide when a feature applies, held in one int with two encodings. From
 * NoRestriction to NeedsHandsFree, each member is one bit and can be combined with the others.
 * From Accelerometer on, members are sequential values that share bit 0x10000000.
 * LegacyHearingAssistance and RockerDeviceOption go back to single bits.
 */
using System;

namespace CyveZo.XPlatform.Common
{
	[Flags]
	public enum FeatureRestrictionType
	{
		/// <summary>
		/// NoRestriction is 0, unlike the None member further down, which is 0x10000025.
		/// </summary>
		NoRestriction = 0x00000000,
		NeedsWireless = 0x00000001,
		NeedsTelcoil = 0x00000002,
		NeedsDAI = 0x00000004,
		/// <summary>
		/// Combines NeedsTelcoil (0x2) and NeedsDAI (0x4). A test with &amp; is non-zero when
		/// either bit is set, while HasFlag needs both bits.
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
		/// <summary>
		/// Restrictions the data files name on one feature or value; compared by equality, not as flags.
		/// </summary>
		Accelerometer = 0x10000000,
		/// <summary>
		/// These values also carry low bits, so AlwaysShow (0x10000001) passes both
		/// HasFlag(NeedsWireless) and HasFlag(Accelerometer), and bit tests cannot tell it from
		/// that combination.
		/// </summary>
		AlwaysShow = 0x10000001,
		AutoPhone = 0x10000002,
		BinauralProgramSync = 0x10000003,
		BoothLeft = 0x10000004,
		BoothRight = 0x10000005,
		CodecBassBoost = 0x10000006,
		CompressionLimitMode = 0x10000007,
		CrosBiCros = 0x10000008,
		DualMicrophone = 0x10000009,
		DualModeTelecoil = 0x1000000A,
		EVFT2 = 0x1000000B,
		EVFTTTM = 0x1000000C,
		FeatureOptionLeft = 0x1000000D,
		FeatureOptionRight = 0x1000000E,
		FeatureOptionUniversal = 0x1000000F,
		HandsFree = 0x10000010,
		HasInSituMic = 0x10000011,
		IsAPSupported = 0x10000012,
		IsDirectCom = 0x10000013,
		IsDualMicroPhoneDevices = 0x10000014,
		IsE2E = 0x10000015,
		IsEVFTSupported = 0x10000016,
		IsHeadSetDevice = 0x10000017,
		IsMFI = 0x10000018,
		IsRechargeable = 0x10000019,
		IsSatisfy = 0x1000001A,
		IsTSGSupported = 0x1000001B,
		IsTSGNS = 0x1000001C,
		IsWireless = 0x1000001D,
		LED = 0x1000001E,
		LEDLightPattern = 0x1000001F,
		MFI = 0x10000020,
		MaRIE = 0x10000021,
		Modulation = 0x10000022,
		NON_PERSIST = 0x10000023,
		NonWireless = 0x10000024,
		/// <summary>
		/// None is a named value, not zero, so None == NoRestriction is false.
		/// </summary>
		None = 0x10000025,
		NotApplicable = 0x10000026,
		OS_RECHARGEABLE = 0x10000027,
		OnlyForDemo = 0x10000028,
		OnlyForLast = 0x10000029,
		OnlyForLecture = 0x1000002A,
		OnlyForMIC = 0x1000002B,
		OnlyForMixIn = 0x1000002C,
		OnlyForPhone = 0x1000002D,
		OnlyForStreaming = 0x1000002E,
		OnlyForTSG = 0x1000002F,
		OnlyForTV = 0x10000030,
		OnlyForVC = 0x10000031,
		PERSIST = 0x10000032,
		ProductFeature = 0x10000033,
		PushToSelect = 0x10000034,
		RANGE_RW = 0x10000035,
		Rechargeable = 0x10000036,
		Satisfy = 0x10000037,
		UPReceiver = 0x10000038,
		UPReceiverMini = 0x10000039,
		Wireless = 0x1000003A,
		WirelessWithoutRemote = 0x1000003B,
		WirelessWithoutRemoteAndRechargableAndAutoPhone = 0x1000003C,
		TenchniquesToRemoveOcclusion = 0x1000003D,
		CompressionModes = 0x1000003E,
		DevConfigInstantFitting = 0x1000003F,
		/// <summary>
		/// Single bits again: 0x20000000 and 0x40000000 lie outside 0x10000000 to 0x1000003F, so
		/// neither equals a sequential value.
		/// </summary>
		LegacyHearingAssistance = 0x20000000,
		RockerDeviceOption = 0x40000000
	}
}
