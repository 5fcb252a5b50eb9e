/*
 * Identifiers for the preferences page sections, passed to NavigationAutomationIds with this
 * class's name as parent. Each value derives from its field name, for example "Clinic", so
 * renaming a field changes the id.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Navigation
{
	public static class PreferencesAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			NavigationAutomationIds.ConstructAutomationId(id, nameof(PreferencesAutomationIds));

		public static readonly string User = ConstructAutomationId();
		public static readonly string Machine = ConstructAutomationId();
		public static readonly string Clinic = ConstructAutomationId();
		public static readonly string Updates = ConstructAutomationId();
	}
}
