/*
 * Identifiers for the package warning step, built under SaveAutomationIds. ReturnToFittingAction
 * matches a field name in CloudDataMismatchedAutomationIds, and only the parent class name
 * separates their arguments.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class PackageWarningAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			SaveAutomationIds.ConstructAutomationId(id, nameof(PackageWarningAutomationIds));

		public static readonly string ReturnToFittingAction = ConstructAutomationId();
		public static readonly string ContinueAction = ConstructAutomationId();
	}
}
