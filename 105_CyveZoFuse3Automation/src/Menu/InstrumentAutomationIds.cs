/*
 * Identifiers for the Instrument menu, and a parent builder for ManageAccessoriesAutomationIds.
 * Fields use the private single-parameter overload, while the internal params overload lets other
 * classes nest under this one.
 */
using System.Runtime.CompilerServices;

using CyveZo.Fuse3.Automation.Extensions;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class InstrumentAutomationIds
	{
		/// <summary>
		/// Field initializers bind to this overload, because a no-argument call fits it without
		/// params expansion. It sends the field name and this class's name to MenuAutomationIds.
		/// </summary>
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			MenuAutomationIds.ConstructAutomationId(id, nameof(InstrumentAutomationIds));

		/// <summary>
		/// Other classes reach this overload, since the private one is not accessible to them.
		/// parentIds and this type go through ToParams before the call reaches MenuAutomationIds.
		/// </summary>
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			MenuAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(InstrumentAutomationIds)));

		public static readonly string TestDeviceAction = ConstructAutomationId();
		public static readonly string ConnectionAction = ConstructAutomationId();
		public static readonly string ReadAction = ConstructAutomationId();
		public static readonly string ReconfigureAction = ConstructAutomationId();
		public static readonly string CalibrateAction = ConstructAutomationId();
		public static readonly string EarToEarAction = ConstructAutomationId();
		public static readonly string RestoreAction = ConstructAutomationId();
		public static readonly string FirmwareUpdateAction = ConstructAutomationId();
		public static readonly string ManageAccessoriesAction = ConstructAutomationId();
		/// <summary>
		/// MuteRightAction and MuteLeftAction match Sidebar field names, but here they are built
		/// under MenuAutomationIds with this class as parent.
		/// </summary>
		public static readonly string MuteRightAction = ConstructAutomationId();
		public static readonly string MuteLeftAction = ConstructAutomationId();
		public static readonly string ChangeFittingTypeAction = ConstructAutomationId();
	}
}
