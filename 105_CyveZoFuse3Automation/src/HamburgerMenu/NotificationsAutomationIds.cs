/*
 * Identifiers for update actions in the hamburger menu. Each field passes its own captured name
 * and one fixed parent class name to the hamburger menu root builder.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class NotificationsAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(OtherAutomationIds));

		public static readonly string CheckUpdateAction = ConstructAutomationId();
		public static readonly string FirmwareUpdateAction = ConstructAutomationId();
		public static readonly string WebUpdateAction = ConstructAutomationId();
	}
}
