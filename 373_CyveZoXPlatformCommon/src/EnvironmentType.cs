/*
 * Kinds of listening environment or input source. Values 0 to 7 are set explicitly, and the rest
 * count on from there, so Normal is 8.
 */
namespace CyveZo.XPlatform.Common
{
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
		/// <summary>
		/// Inserting a member here shifts the value of every member after it.
		/// </summary>
		Normal,
		Music,
		Calling,
		MixIn,
		ReCom,
		Zinger,
		BassBoost,
		TSGOnly,
		Unknown,
		AudID_Multi_DirectionalityEasy,
		DYNAMIC_AUTO_ADAPTIVE,
		TVStreamer,
		TelecoilStreamer,
		Booster,
		RemoteEdit,
		RemoteCore,
		BLEV2,
		Open,
		RECEIVER_IN_CALL,
		CrossTalkCanceller,
		Special,
		Stethoscope,
		RemoteMicrophone,
		TelecoilManualOnTransmitter
	}
}
