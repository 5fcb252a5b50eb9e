/*
 * Direction between curves: None (0), StartToCurrent (1) and CurrentToEnd (2).
 */
namespace CyveZo.XPlatform.Common
{
	public enum SatisfyDirection
	{
		None,
		StartToCurrent,
		CurrentToEnd,
	}
}
