/*
 * Root builder for instrument screen identifiers. Child classes pass their own name as parentIds,
 * and the values go to Automation.ConstructAutomationId under this class's name.
 */
namespace CyveZo.Fuse3.Automation.Instruments
{
	using System.Runtime.CompilerServices;

	public static class InstrumentsAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(InstrumentsAutomationIds), id, parentIds);

		public static readonly string ChangeInstrumentAction = ConstructAutomationId();
		public static readonly string SaveAction = ConstructAutomationId();
	}
}
