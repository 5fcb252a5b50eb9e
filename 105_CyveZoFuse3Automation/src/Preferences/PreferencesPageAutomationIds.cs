/*
 * Root builder and identifier for the preferences page. DefaultLanguageComboBoxAutomationId is
 * built with no parents, so its params array is empty.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Preferences
{
	public static class PreferencesPageAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(PreferencesPageAutomationIds), id, parentIds);

		public static readonly string DefaultLanguageComboBoxAutomationId = ConstructAutomationId();
	}
}
