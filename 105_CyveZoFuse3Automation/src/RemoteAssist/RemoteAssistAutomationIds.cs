/*
 * Root builder and identifiers for the buttons of the remote assist flow. The internal params
 * overload lets other classes in the assembly nest under this root.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.RemoteAssist
{
	public static class RemoteAssistAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(RemoteAssistAutomationIds), id, parentIds);

		/// <summary>
		/// CloudSaveAutomationIds uses the same six member names, but under SaveAutomationIds with
		/// its own parent, so the arguments differ.
		/// </summary>
		public static readonly string SendSettingsAction = ConstructAutomationId();
		public static readonly string SuccessContinueAction = ConstructAutomationId();
		public static readonly string FailureContinueAction = ConstructAutomationId();
		public static readonly string SuccessExitAction = ConstructAutomationId();
		public static readonly string FailureExitAction = ConstructAutomationId();
		public static readonly string TryAgainAction = ConstructAutomationId();
	}
}
