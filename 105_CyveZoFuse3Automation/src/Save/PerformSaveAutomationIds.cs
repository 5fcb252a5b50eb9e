/*
 * Identifiers for the perform-save step, built under SaveAutomationIds with this class's name as
 * parent. SendPackage has no Action suffix and keeps its field name exactly as captured.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class PerformSaveAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			SaveAutomationIds.ConstructAutomationId(id, nameof(PerformSaveAutomationIds));

		public static readonly string ExitAction = ConstructAutomationId();
		public static readonly string ContinueAction = ConstructAutomationId();
		public static readonly string SendPackage = ConstructAutomationId();
		public static readonly string TakeBackAction = ConstructAutomationId();
	}
}
