/*
 * Identifier for SoundPlayerAction, built by the hamburger menu root builder from the field name
 * with this class's name as parent.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class OtherAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(OtherAutomationIds));

		public static readonly string SoundPlayerAction = ConstructAutomationId();
	}
}
