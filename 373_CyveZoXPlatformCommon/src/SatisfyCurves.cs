/*
 * Satisfy curve positions: Start (0), Current (1) and EndNone (2).
 */
namespace CyveZo.XPlatform.Common
{
	public enum SatisfyCurves
	{
		Start,
		Current,
		EndNone,
	}
}
