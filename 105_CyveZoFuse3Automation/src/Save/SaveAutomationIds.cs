/*
 * Root builder for save flow identifiers. It holds no fields, and the save step classes nest under
 * it.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Save
{
	public static class SaveAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(SaveAutomationIds), id, parentIds);
	}
}
