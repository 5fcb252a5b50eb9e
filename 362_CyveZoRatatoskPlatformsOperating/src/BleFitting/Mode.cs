/*
 * Byte flags with one bit per member, bits 0 through 3, so modes can be combined with OR.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.BleFitting
{
	[Flags]
	public enum Mode : byte
	{
		HostConnectedMode = (0x01 << 0),
		RftMode = (0x01 << 1),
		LoadFittingBlock = (0x01 << 2),
		SendFittingBlock = (0x01 << 3),
	}
}
