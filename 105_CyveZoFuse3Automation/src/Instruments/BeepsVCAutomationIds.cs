/*
 * Identifiers for the BeepsVC instrument screen, nested under InstrumentsAutomationIds with this
 * class's name as the parent id.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Instruments
{
	public static class BeepsVCAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			InstrumentsAutomationIds.ConstructAutomationId(id, nameof(BeepsVCAutomationIds));

		/// <summary>
		/// Builds a per-item id with LedLightPatternItemsAutomationIds as the base, side in the id
		/// position and itemAction as the single trailing parent value.
		/// </summary>
		public static string GetLedLightPatternItemsAutomationIds(string side, string itemAction) =>
			Automation.ConstructAutomationId(LedLightPatternItemsAutomationIds, side, itemAction);

		public static readonly string RightLedLightPatternItems = ConstructAutomationId();
		public static readonly string LeftLedLightPatternItems = ConstructAutomationId();
		public static readonly string LedLightPatternItemsAutomationIds = ConstructAutomationId();
		public static readonly string SaveAction = ConstructAutomationId();
	}
}
