/*
 * Root builder for patient identifiers. It has no fields of its own, and ProfileAutomationIds
 * nests under it.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Patient
{
	public static class PatientAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(PatientAutomationIds), id, parentIds);
	}
}
