/*
 * Identifiers for the reset sub-menu, nested under the Fitting menu through the internal builder
 * of FittingAutomationIds, with this class's name as parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class ResetAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			FittingAutomationIds.ConstructAutomationId(id, nameof(ResetAutomationIds));

		public static readonly string InitialFitAction = ConstructAutomationId();
		public static readonly string AutoREMAction = ConstructAutomationId();
	}
}
