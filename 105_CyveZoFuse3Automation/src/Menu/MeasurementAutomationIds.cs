/*
 * Identifiers for the measurement entries under the View menu, built through the internal overload
 * of ViewAutomationIds with this class's name passed as parentIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class MeasurementAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			ViewAutomationIds.ConstructAutomationId(id, nameof(MeasurementAutomationIds));

		public static readonly string AudiogramCounselingAction = ConstructAutomationId();
		public static readonly string InSituAudiometryAction = ConstructAutomationId();
	}
}
