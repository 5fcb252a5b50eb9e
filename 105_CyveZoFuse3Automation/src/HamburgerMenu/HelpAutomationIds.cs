/*
 * Identifier for ConnectionAssistantAction, built from the field name with this class's name as
 * the single parent id.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class HelpAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(HelpAutomationIds));

		public static readonly string ConnectionAssistantAction = ConstructAutomationId();
	}
}
