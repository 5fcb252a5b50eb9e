/*
 * LED patterns with explicit values: Disable is 0 and Unknown is 3.
 */
namespace CyveZo.XPlatform.Common
{
	public enum LedLightPattern
	{
		Disable = 0,
		OperationalChange = 1,
		ContinuousFeedback = 2,
		Unknown = 3
	}
}
