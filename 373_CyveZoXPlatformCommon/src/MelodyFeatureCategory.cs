/*
 * Melody feature categories numbered by position, from None (0) to RechargeCurveMelody (9).
 */
namespace CyveZo.XPlatform.Common
{
	public enum MelodyFeatureCategory
	{
		None,
		Themes,
		ProgramChange,
		BatteryWarning,
		ProgramBeeps,
		VolumeControl,
		DelayedActivation,
		WirelessNotifications,
		PowerDown,
		RechargeCurveMelody
	}
}
