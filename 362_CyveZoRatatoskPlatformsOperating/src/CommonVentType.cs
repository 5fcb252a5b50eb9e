using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	// -- PLEASE DO NOT CHANGE THE ORDER ------------

	public enum CommonVentType : byte
	{
		/// <summary>
		/// These values are stored as bytes in the device, so existing numbers must not be changed
		/// or reused.
		/// </summary>
		None = 0,
		ComplyTip = 1,
		OpenDome = 2,
		TulipDome = 3,
		PowerDome = 4,
		StandardDome = 5,
		DoubleDome = 6,
		Pressure = 7,
		SmallVent = 8,
		MediumVent = 9,
		LargeVent = 10,
		HollowShellMediumVent = 11,
		HollowShellLargeVent = 12,

		// Must have the greatest number.
		Unknown = 0xFF,
	}
}
