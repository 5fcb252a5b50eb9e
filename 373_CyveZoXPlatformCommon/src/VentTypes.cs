/*
 * Vent flags with one bit each. Both is its own bit, 0x4, not Regular | InsituOnly, which would be
 * 3.
 */
using System;

namespace CyveZo.XPlatform.Common
{
	[Flags]
	public enum VentTypes
	{
		None        = 0x00000000,
		Regular     = 0x00000001,
		InsituOnly  = 0x00000001 << 1,
		Both        = 0x00000004,
		NoVentDome = 0x00000008,
		FrontVentDome = 0x00000010,
		ClosedVent = 0x00000020,
		SenseVent = 0x00000040
	}
}
