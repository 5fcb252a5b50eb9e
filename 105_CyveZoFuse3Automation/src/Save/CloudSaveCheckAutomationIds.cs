/*
 * Identifier for SkipAction, built under SaveAutomationIds with this class's name as parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class CloudSaveCheckAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			SaveAutomationIds.ConstructAutomationId(id, nameof(CloudSaveCheckAutomationIds));

		public static readonly string SkipAction = ConstructAutomationId();
	}
}
