/*
 * Identifier built under SaveAutomationIds with this class's name as parent. Only that parent name
 * separates it from the ReturnToFittingAction in PackageWarningAutomationIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class CloudDataMismatchedAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			SaveAutomationIds.ConstructAutomationId(id, nameof(CloudDataMismatchedAutomationIds));

		public static readonly string ReturnToFittingAction = ConstructAutomationId();
	}
}
