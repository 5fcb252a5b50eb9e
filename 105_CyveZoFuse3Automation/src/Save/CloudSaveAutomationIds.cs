/*
 * Identifiers for the cloud save outcome buttons. Each passes its field name, with this class's
 * name as parent, to SaveAutomationIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class CloudSaveAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			SaveAutomationIds.ConstructAutomationId(id, nameof(CloudSaveAutomationIds));

		/// <summary>
		/// The Success and Failure variants are separate fields because each captures its own name,
		/// and a shared name would give identical arguments.
		/// </summary>
		public static readonly string SendSettingsAction = ConstructAutomationId();
		public static readonly string SuccessContinueAction = ConstructAutomationId();
		public static readonly string FailureContinueAction = ConstructAutomationId();
		public static readonly string SuccessExitAction = ConstructAutomationId();
		public static readonly string FailureExitAction = ConstructAutomationId();
		public static readonly string TryAgainAction = ConstructAutomationId();
	}
}
