/*
 * Root builder for hamburger menu identifiers. Sub-menu classes pass their own name as parentIds,
 * and every value goes to Automation.ConstructAutomationId under this class's name.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class HamburgerMenuAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(HamburgerMenuAutomationIds), id, parentIds);

		public static readonly string HamburgerAction = ConstructAutomationId();
	}
}
