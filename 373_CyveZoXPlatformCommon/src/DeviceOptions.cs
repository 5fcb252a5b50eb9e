using System;

namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Flag values skip 0x20 to 0x80, so those bits are free for new options.
	/// </summary>
	[Flags]
	public enum DeviceOptions
	{
		None          = 0x00000000,
		VC            = 0x00000001,
		DAI           = 0x00000002,
		Telecoil      = 0x00000004,
		PushButton    = 0x00000008,
		CustomTube    = 0x00000010,
		TSG			  = 0x00000100,
		AVC			  = 0x00000200,
		MFI			  = 0x00000400,
		LongTube	  = 0x00000800,
		UseCustomDeviceImage = 0x00001000
	}
}
