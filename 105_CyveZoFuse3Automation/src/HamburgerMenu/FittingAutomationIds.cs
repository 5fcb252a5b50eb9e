/*
 * Holds identifiers for fitting entries in the hamburger menu. Each field's initializer sends its
 * own member name, with this class's name as the only parent, to the hamburger menu root builder.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class FittingAutomationIds
	{
		/// <summary>
		/// CallerMemberName fills id with the name of the field being initialized, so renaming a
		/// field changes its value.
		/// </summary>
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(FittingAutomationIds));

		public static readonly string AcceptanceManagerAction = ConstructAutomationId();
		public static readonly string AutoREMAction = ConstructAutomationId();
		public static readonly string CableGuideAction = ConstructAutomationId();

		public static readonly string FeatureDemoAction = ConstructAutomationId();

		public static readonly string GuideAction = ConstructAutomationId();
		public static readonly string TinnitusSoundGeneratorAction = ConstructAutomationId();
	}
}
