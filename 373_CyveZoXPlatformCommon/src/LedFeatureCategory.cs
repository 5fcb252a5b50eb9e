/*
 * LED feature categories; VisualIndicators is 0, and there is no None member.
 */
namespace CyveZo.XPlatform.Common
{
	public enum LedFeatureCategory
	{
		VisualIndicators,
		StartUpSignal,
		ProgramChange,
		BatteryWarning,
		VolumeControl,
		WirelessStreaming
	}
}
