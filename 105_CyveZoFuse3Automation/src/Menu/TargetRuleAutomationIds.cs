/*
 * Identifiers for the target rule sub-menu and its custom rule controls, nested under the Fitting
 * menu. A Get helper extends the stored ItemsAutomationIds base with item names for entries that
 * vary at run time.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class TargetRuleAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			FittingAutomationIds.ConstructAutomationId(id, nameof(TargetRuleAutomationIds));

		/// <summary>
		/// Passes null where the side-based helpers pass a side, then the items as parentIds.
		/// Calling it with no items passes an empty array.
		/// </summary>
		public static string GetItemsAutomationIds(params string[] items) =>
			Automation.ConstructAutomationId(ItemsAutomationIds, null, items);

		public static readonly string CustomAction = ConstructAutomationId();
		public static readonly string ParametersAction = ConstructAutomationId();
		public static readonly string CustomTargetRuleNewAction = ConstructAutomationId();
		public static readonly string CustomTargetRuleDeleteAction = ConstructAutomationId();
		public static readonly string CustomTargetRuleSaveAction = ConstructAutomationId();
		public static readonly string ItemsAutomationIds = ConstructAutomationId();
		public static readonly string UpArrowUpdateOffsetsAction = ConstructAutomationId();
		public static readonly string DownArrowUpdateOffsetsAction = ConstructAutomationId();
		public static readonly string ResetRuleAction = ConstructAutomationId();

		/// <summary>
		/// The combo box and text box fields use the same field-name scheme as the action ids.
		/// </summary>
		public static readonly string CustomRulesComboBox = ConstructAutomationId();
		public static readonly string BaseRulesComboBox = ConstructAutomationId();

		public static readonly string NewRuleOkayAction = ConstructAutomationId();
		public static readonly string NewRuleCancelAction = ConstructAutomationId();

		public static readonly string NewRuleTextBox = ConstructAutomationId();
	}
}
