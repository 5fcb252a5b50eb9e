namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Explicit values keep stored numbers stable when members are reordered.
	/// </summary>
	public enum EnvironmentType
	{
		Microphone = 0,
		AcousticPhone = 1,
		Telcoil = 2,
		TelecoilLoop = 3, /* equal to OLD telcoil mode*/
		DirectAudioInput = 4,
		BlueToothBridge = 5,
		Streamer = 6,
		TestEnvironment = 7,
		Normal,
		Music,
		Calling,
		MixIn,
		ReCom,
		Zinger,
		BassBoost,
		TSGOnly,
		Unknown = 16,
		AudID_Multi_DirectionalityEasy = 17,
		DYNAMIC_AUTO_ADAPTIVE = 18,
		TVStreamer = 19,
		TelecoilStreamer = 20,
		Booster = 21,
		RemoteEdit = 22,
		RemoteCore = 23,
		BLEV2 = 24,
		Open = 25,
		RECEIVER_IN_CALL = 26,
		CrossTalkCanceller = 27,
		Special = 28,
		Stethoscope = 29,
		RemoteMicrophone = 30,
		TelecoilManualOnTransmitter = 31
	}
}
