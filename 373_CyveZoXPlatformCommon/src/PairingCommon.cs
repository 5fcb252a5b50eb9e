/*
 * Two enums for accessory pairing: the kind of accessory, and the action to take on it.
 */
namespace CyveZo.XPlatform.Common
{
	public enum FuseAccessoryType
	{
		/// <summary>
		/// SAS is 0, so a default FuseAccessoryType is SAS rather than None, which is 13.
		/// </summary>
		SAS,
		RemoteControl,
		BTB,
		SpouseMicrophone,
		SpouseMicrophone2,
		BLE,
		SpouseMicrophone2Pro,
		SpouseMicrophone2Micro,
		SimpleBLE,
		Apollo_MultiMic,
		Apollo_TVStreamer,
		BleGenericCentral,
		Streamer,
		/// <summary>
		/// Values are positional, so inserting a member above None shifts None and every member
		/// after it.
		/// </summary>
		None,
		MFI,
		PhoneClip,
		TVConnector,
		MoxiTV,
		Neckloop,
		Readi,
		UPCComboStd,
		UPCComboMini,
		AccessoryAPI2,
		EA_Bluetooth_Mic_Hub,
		EA_Enhanced_Spouse_Microphone,
		EA_Spouse_Microphone,
		EA_Streamer_Pro,
		EduTuner,
		ExternalControlUSBMac,
		ExternalControlUSBPC,
		LegacyRemoteControl,
		LegacyStreamer,
		MultiChannelIntegratedMicrophone,
		MultiChannelRemote,
		RemoteControlCircular,
		SASStreamer,
		SpouseMultiMicrophone,
		SpouseRemoteControl,
		StreamerPlus,
		StreamerPro,
		TV,
		ThreeWayRemote,
		Tuner,
		TunerNew,
		TwoWayRemote,
		XinoMicLeft,
		XinoMicRight,
		BleTvStreamer1,
		BleSpouseMicrophone1,
		// The names the device access layer gives the types it converts from the instrument's accessories.
	}

	public enum FusePairingAction
	{
		/// <summary>
		/// Ignore is 0, which makes it the action an unset field holds.
		/// </summary>
		Ignore,
		ToPair,
		ToUnpair,
		Connect
	}
}
