/*
 * Bit flags for the options a device has. Each member owns one bit and all 32 bits are used, so
 * values combine with | and are tested with & or HasFlag. None is 0 and sets no bit.
 */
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
		UseCustomDeviceImage = 0x00001000,
		LevelBalance = 0x00002000,
		SoundBalance = 0x00004000,
		ReComCNDL_000 = 0x00008000,
		Zinger = 0x00010000,
		Master = 0x00020000,
		Slave = 0x00040000,
		Both = 0x00080000,
		RANGE = 0x00100000,
		Rechargable = 0x00200000,
		T2Implant = 0x00400000,
		/// <summary>
		/// These three use bits 0x20, 0x40 and 0x80, although they are listed after the higher
		/// bits.
		/// </summary>
		Allison = 0x00000020,
		NaturalDirectionality = 0x00000040,
		ANALOG = 0x00000080,
		ANALOG3 = 0x00800000,
		DAI_AUTO_JUMP = 0x01000000,
		Toggle = 0x02000000,
		TinnitusMasking = 0x04000000,
		IsAssistRemote = 0x08000000,
		MultipleVolumeControl = 0x10000000,
		EnvironmentsAvailableAlways = 0x20000000,
		SatisfyAvailable = 0x40000000,
		/// <summary>
		/// 0x80000000 is larger than int's maximum, so unchecked turns it into the negative sign
		/// bit.
		/// </summary>
		CapacityPlus = unchecked((int)0x80000000)
	}
}
