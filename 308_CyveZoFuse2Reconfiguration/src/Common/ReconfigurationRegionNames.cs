/*
 * Region name constant whose value, through nameof, is exactly "ReconfigurationMainContent".
 */
namespace CyveZo.Fuse2.Reconfiguration.Common
{
	public class ReconfigurationRegionNames
	{
		public const string ReconfigurationMainContent = nameof(ReconfigurationMainContent);
	}
}
