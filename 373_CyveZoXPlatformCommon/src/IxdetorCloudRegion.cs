/*
 * Cloud regions with explicit values; Undefined (0) is the unset default.
 */
namespace CyveZo.XPlatform.Common
{
	public enum IxdetorCloudRegion
	{
		Undefined = 0,

		EU = 1,

		US = 2,

		AU = 3,

		CN = 4,
	}
}
