/*
 * Identifiers for the sections of the about page, built under NavigationAutomationIds with this
 * class's name as parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Navigation
{
	public static class AboutAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			NavigationAutomationIds.ConstructAutomationId(id, nameof(AboutAutomationIds));

		/// <summary>
		/// These names have no Action suffix, and the captured field name is used as is, for
		/// example "Version".
		/// </summary>
		public static readonly string Version = ConstructAutomationId();
		public static readonly string Copyright = ConstructAutomationId();
		public static readonly string License = ConstructAutomationId();
		public static readonly string Privacy = ConstructAutomationId();
		public static readonly string Components = ConstructAutomationId();
	}
}
