/*
 * Identifier for PreferencesAction, built under MenuAutomationIds with this class's name as
 * parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class EditAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			MenuAutomationIds.ConstructAutomationId(id, nameof(EditAutomationIds));

		public static readonly string PreferencesAction = ConstructAutomationId();
	}
}
