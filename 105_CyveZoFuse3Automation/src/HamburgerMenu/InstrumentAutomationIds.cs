/*
 * Identifiers for instrument actions in the hamburger menu, each derived from its own field name.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class InstrumentAutomationIds
	{
		/// <summary>
		/// Example: ResetToInitialFitAction becomes
		/// Automation.ConstructAutomationId("HamburgerMenuAutomationIds",
		/// "ResetToInitialFitAction", ["InstrumentAutomationIds"]) through the root builder.
		/// </summary>
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(InstrumentAutomationIds));

		public static readonly string AccessoryUpdaterAction = ConstructAutomationId();
		public static readonly string AutoFitAction = ConstructAutomationId();
		public static readonly string ReconfigureAction = ConstructAutomationId();
		public static readonly string ResetToInitialFitAction = ConstructAutomationId();
		public static readonly string TestDeviceAction = ConstructAutomationId();
	}
}
