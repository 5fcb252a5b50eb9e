/*
 * Identifiers for File menu entries. Each field's name plus this class's name goes to
 * MenuAutomationIds, so SaveAction here has different arguments from the other SaveAction fields.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class FileAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			MenuAutomationIds.ConstructAutomationId(id, nameof(FileAutomationIds));

		public static readonly string SaveAction = ConstructAutomationId();
		public static readonly string ExitAction = ConstructAutomationId();
	}
}
