/*
 * Tube and hook kinds numbered by position from None (0); Flex13 has value 12, so a member's name
 * does not give its value.
 */
namespace CyveZo.XPlatform.Common
{
	public enum Tubes
	{
		None,
		UP,
		HP,
		MP,
		LP,
		MaRIE,
		BR,
		Hook,
		HookM,
		Tube,
		VC,
		Standard,
		Flex13,
		Flex16,
		Flex20,
		Flex20_FlexLP,
		Flex25,
		Flex25_Octopus,
		Flex_Detec13,
		Flex_Detec16,
		Custom,
		CustomConnector,
		CustomDevice,
		CustomHook,
		Default,
		Dome,
		HighFlow,
		LowFlow,
		Receiver,
		ThinTube,
		UltraLight,
		Sleeve16
	}
}
