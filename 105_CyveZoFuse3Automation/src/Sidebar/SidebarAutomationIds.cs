/*
 * Identifiers for the sidebar's connect, add, mute, expand and collapse controls. Each is built
 * directly from the field name and this class's name.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Sidebar
{
	public static class SidebarAutomationIds
	{
		/// <summary>
		/// This builder is private and takes no parentIds, so no other class can nest under the
		/// sidebar, and every value here has no parent.
		/// </summary>
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			Automation.ConstructAutomationId(nameof(SidebarAutomationIds), id);

		public static readonly string ConnectAction = ConstructAutomationId();
		public static readonly string AddLeftAction = ConstructAutomationId();
		public static readonly string AddRightAction = ConstructAutomationId();
		public static readonly string MuteLeftAction = ConstructAutomationId();
		public static readonly string MuteRightAction = ConstructAutomationId();
		public static readonly string ExpandAction = ConstructAutomationId();
		public static readonly string CollapseAction = ConstructAutomationId();
	}
}
