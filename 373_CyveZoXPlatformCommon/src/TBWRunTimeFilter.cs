/*
 * Bit flags for run-time exclusions; the combined value 3 sets both single exclusions.
 */
using System;

namespace CyveZo.XPlatform.Common
{
	[Flags]
	public enum TBWRunTimeFilter
	{		
		Exclusions_None               = 0x00000000,		
		ExcludeFromLinearMode         = 0x00000001,		
		ExcludeFromPediatricMode      = 0x00000002,		
		ExcludeFromPediatricAndLienar = 0x00000003,
	}
}
