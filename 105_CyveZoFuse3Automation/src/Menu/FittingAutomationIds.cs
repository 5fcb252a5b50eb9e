/*
 * Identifiers for the Fitting menu, and a parent builder for its sub-menus. Its own fields use the
 * private overload, while ResetAutomationIds, TargetRuleAutomationIds and ToolsAutomationIds call
 * the internal one to nest under this class.
 */
using System.Runtime.CompilerServices;

using CyveZo.Fuse3.Automation.Extensions;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class FittingAutomationIds
	{
		/// <summary>
		/// A call with no arguments binds here rather than to the params overload, because C#
		/// prefers a candidate that applies without params expansion.
		/// </summary>
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			MenuAutomationIds.ConstructAutomationId(id, nameof(FittingAutomationIds));

		/// <summary>
		/// Passes parentIds through the ToParams extension along with this type, then forwards the
		/// child's id and that result to MenuAutomationIds.
		/// </summary>
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			MenuAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(FittingAutomationIds)));

		public static readonly string AutoREMAction = ConstructAutomationId();
		public static readonly string TargetRuleAction = ConstructAutomationId();
		public static readonly string BinauralCorrectionAction = ConstructAutomationId();
		public static readonly string AutoRelateAction = ConstructAutomationId();
		public static readonly string ResetAction = ConstructAutomationId();
		public static readonly string ReadFromDatabaseAction = ConstructAutomationId();
		public static readonly string UseBoneConductionAction = ConstructAutomationId();
		public static readonly string UseUCLAction = ConstructAutomationId();
		public static readonly string EnableSafeFittingAction = ConstructAutomationId();
		public static readonly string ToolsAction = ConstructAutomationId();
	}
}
