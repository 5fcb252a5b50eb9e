/*
 * Fitting modes with explicit values 0 to 17, so reordering members keeps their numbers. Undefined
 * (0) is the default.
 */
namespace CyveZo.XPlatform.Common
{
	public enum FittingTypes
	{
		Undefined = 0,

		Bilateral = 1,

		Bimodal = 2,

		/// <summary>
		/// Only port 1 or 2 connected, not both
		/// </summary>
		Monaural = 3,

		CROS = 4,
		ThirdPartyCros = 5,
		SpecialNormalization = 6,
		Analog = 7,
		SelfFit = 8,
		Auto = 9,
		CrossCore = 10,
		Invivo = 11,
		IOS = 12,
		EarToEar = 13,
		Measurement = 14,
		eDoubleCros = 15,
		Pairing = 16,
		InSituCompare = 17
	}
}
