/*
 * Two pattern choices whose member names are passed on as strings.
 */
namespace CyveZo.Algorithm.Palpatine6
{
	public enum DirectionalityPatternType
	{
		Pattern1,
		Pattern2,
	}
}
