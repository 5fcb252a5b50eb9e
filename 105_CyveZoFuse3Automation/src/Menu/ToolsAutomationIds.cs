/*
 * Identifiers for the tools sub-menu under the Fitting menu. Each initializer captures its field
 * name and calls the internal overload of FittingAutomationIds with this class's name. That
 * overload forwards through MenuAutomationIds to Automation.ConstructAutomationId.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class ToolsAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			FittingAutomationIds.ConstructAutomationId(id, nameof(ToolsAutomationIds));

		public static readonly string GainAdjustmentAction = ConstructAutomationId();
		public static readonly string AdvancedFeaturesAction = ConstructAutomationId();
		public static readonly string PhysicalPropertiesAction = ConstructAutomationId();
		public static readonly string GuideAction = ConstructAutomationId();
		public static readonly string DataLoggingAction = ConstructAutomationId();
		public static readonly string EnvironmentalOptimizerAction = ConstructAutomationId();
		/// <summary>
		/// TinnitusSoundGeneratorAction, AcceptanceManagerAction and GuideAction reuse hamburger
		/// menu field names. Their different parent chain keeps their arguments apart.
		/// </summary>
		public static readonly string TinnitusSoundGeneratorAction = ConstructAutomationId();
		public static readonly string AcceptanceManagerAction = ConstructAutomationId();
		public static readonly string DeviceControlsAction = ConstructAutomationId();
	}
}
