/*
 * Identifiers for the accessory management sub-menu. They sit one level below the Instrument menu,
 * through the internal builder of InstrumentAutomationIds, which receives this class's name as
 * parentIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
	public static class ManageAccessoriesAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			InstrumentAutomationIds.ConstructAutomationId(id, nameof(ManageAccessoriesAutomationIds));

		public static readonly string WirelessAction = ConstructAutomationId();
		public static readonly string BluetoothAction = ConstructAutomationId();
		public static readonly string UpdaterAction = ConstructAutomationId();
	}
}
