namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Explicit values keep stored numbers stable; None (0) is the default.
	/// </summary>
	public enum UICategories
	{
		/// <summary>
		/// None.
		/// </summary>
		None = 0,

		/// <summary>
		/// Advanced Feature Category for Full Fit Solution Only.
		/// </summary>
		AdvancedFeature = 1,

		/// <summary>
		/// Physical Property Category for Full Fit Solution Only.
		/// </summary>
		PhysicalPropertyFeature = 2,

		/// <summary>
		/// VC is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		VC = 3,

		/// <summary>
		/// Melody is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		Melody = 4,

		/// <summary>
		/// WirelessMelody is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		WirelessMelody = 5,

		/// <summary>
		/// ToggleButton is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		ToggleButton = 6,

		/// <summary>
		/// Satisfy is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		Satisfy = 7,

		/// <summary>
		/// EVFT is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		EVFT = 8,
		
		/// <summary>
		/// TSG is a defined UI category as it cannot fall into one of the above definitions.
		/// </summary>
		TSG = 9,
		Undefined,
		Instruments,
		HiddenFromUI,
		FTC,
		Singleton,
		Processing,
		PushButton,
		HearingAim1,
		OmniVision
	}
}
