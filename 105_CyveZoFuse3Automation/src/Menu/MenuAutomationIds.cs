/*
 * Root builder for the application menu. The top-level menu entries are its own fields, and every
 * sub-menu class in this namespace eventually routes through it.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class MenuAutomationIds
	{
		/// <summary>
		/// Passes this class's name first, then the member name, then parentIds unchanged. When
		/// there are no parents, the params array is empty.
		/// </summary>
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(MenuAutomationIds), id, parentIds);

		public static readonly string HomeAction = ConstructAutomationId();
		public static readonly string FileAction = ConstructAutomationId();
		public static readonly string EditAction = ConstructAutomationId();
		public static readonly string ViewAction = ConstructAutomationId();
		public static readonly string FittingAction = ConstructAutomationId();
		public static readonly string InstrumentAction = ConstructAutomationId();
		public static readonly string HelpAction = ConstructAutomationId();
	}
}
