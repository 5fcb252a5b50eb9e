/*
 * Factory gain presets; UnKnown is 0, while None comes later, at 10.
 */
namespace CyveZo.XPlatform.Common
{
	public enum FactoryGainTypes
	{
		UnKnown,
		FOG,
		LIN18,
		LIN20,
		LIN10,
		RTG7,
		RTG12,
		RTG14,
		UserDefined,
		CustomGain2,
		None,
		CompressorOFF
	}
}
