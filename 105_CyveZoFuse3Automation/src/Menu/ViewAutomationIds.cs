/*
 * Identifiers for the View menu, plus a parent builder for MeasurementAutomationIds. Language,
 * coupler and stimulus each have a fixed action id and a base id, and a Get helper extends that
 * base with item names known only at run time.
 */
using System.Runtime.CompilerServices;

using CyveZo.Fuse3.Automation.Extensions;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class ViewAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			MenuAutomationIds.ConstructAutomationId(id, nameof(ViewAutomationIds));

		/// <summary>
		/// Child classes use this internal params overload, while field initializers bind to the
		/// private one.
		/// </summary>
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			MenuAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(ViewAutomationIds)));

		/// <summary>
		/// Passes LanguageActionItemsAutomationIds as the base, null for the id and items as
		/// parentIds. The coupler and stimulus helpers below follow the same shape.
		/// </summary>
		public static string GetLanguageActionItemsAutomationIds(params string[] items) =>
			Automation.ConstructAutomationId(LanguageActionItemsAutomationIds, null, items);

		public static string GetCouplerActionItemsAutomationIds(params string[] items) =>
			Automation.ConstructAutomationId(CouplerActionItemsAutomationIds, null, items);

		public static string GetStimulusActionItemsAutomationIds(params string[] items) =>
			Automation.ConstructAutomationId(StimulusActionItemsAutomationIds, null, items);

		/// <summary>
		/// Each action field is paired with the base id that its Get helper reads.
		/// </summary>
		public static readonly string LanguageAction = ConstructAutomationId();
		public static readonly string LanguageActionItemsAutomationIds = ConstructAutomationId();
		public static readonly string CouplerAction = ConstructAutomationId();
		public static readonly string CouplerActionItemsAutomationIds = ConstructAutomationId();
		public static readonly string StimulusAction = ConstructAutomationId();
		public static readonly string StimulusActionItemsAutomationIds = ConstructAutomationId();
		public static readonly string MeasurementAction = ConstructAutomationId();
	}
}
