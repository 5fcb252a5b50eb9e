/*
 * Identifiers for the physical properties instrument screen. The fixed fields pass their member
 * name and this class's name up through InstrumentsAutomationIds. The three Get methods instead
 * start from a stored base field and append a side plus any number of item names, so list entries
 * that exist only at run time can be addressed.
 */
namespace CyveZo.Fuse3.Automation.Instruments
{
	using System.Runtime.CompilerServices;

	public static class PhysicalPropertiesAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			InstrumentsAutomationIds.ConstructAutomationId(id, nameof(PhysicalPropertiesAutomationIds));

		/// <summary>
		/// Passes VentItemsAutomationIds as the base, side in the id position and items as
		/// parentIds. When no items are given, the params array is empty rather than null.
		/// </summary>
		public static string GetVentItemsAutomationIds(string side, params string[] items) =>
			Automation.ConstructAutomationId(VentItemsAutomationIds, side, items);

		public static string GetTubeItemsAutomationIds(string side, params string[] items) =>
			Automation.ConstructAutomationId(TubeItemsAutomationIds, side, items);

		/// <summary>
		/// Has the same shape as the vent and tube helpers, with DomeSizeItemsAutomationIds as the
		/// base.
		/// </summary>
		public static string GetDomeSideItemsAutomationIds(string side, params string[] items) =>
			Automation.ConstructAutomationId(DomeSizeItemsAutomationIds, side, items);

		public static readonly string CalibrateDFSAction = ConstructAutomationId();
		public static readonly string SaveAction = ConstructAutomationId();
		public static readonly string ChangeTechnologyLevelAction = ConstructAutomationId();
		public static readonly string ReconfigureAction = ConstructAutomationId();
		public static readonly string CopyLeftAction = ConstructAutomationId();
		public static readonly string CopyRightAction = ConstructAutomationId();
		public static readonly string FittingTypeSelected = ConstructAutomationId();
		/// <summary>
		/// The Right and Left fields are separate fixed ids, while the matching ItemsAutomationIds
		/// field is the base that a Get method extends.
		/// </summary>
		public static readonly string RightVentItems = ConstructAutomationId();
		public static readonly string LeftVentItems = ConstructAutomationId();
		public static readonly string VentItemsAutomationIds = ConstructAutomationId();
		public static readonly string RightTubeItems = ConstructAutomationId();
		public static readonly string LeftTubeItems = ConstructAutomationId();
		public static readonly string TubeItemsAutomationIds = ConstructAutomationId();
		public static readonly string RightDomeSizeItems = ConstructAutomationId();
		public static readonly string LeftDomeSizeItems = ConstructAutomationId();
		public static readonly string DomeSizeItemsAutomationIds = ConstructAutomationId();
	}
}
