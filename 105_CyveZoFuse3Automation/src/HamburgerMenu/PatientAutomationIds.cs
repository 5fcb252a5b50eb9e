/*
 * Identifiers for hamburger menu actions. Each field's name is captured through CallerMemberName
 * and passed as the id to the hamburger menu root builder, together with one fixed parent name.
 */
namespace CyveZo.Fuse3.Automation.HamburgerMenu
{
	using System.Runtime.CompilerServices;

	public static class PatientAutomationIds
	{
		private static string ConstructAutomationId([CallerMemberName] string id = "") =>
			HamburgerMenuAutomationIds.ConstructAutomationId(id, nameof(FittingAutomationIds));

		public static readonly string InSituAudiometryAction = ConstructAutomationId();
		public static readonly string SpeechAction = ConstructAutomationId();
		public static readonly string PediatricsMeasurementsAction = ConstructAutomationId();
	}
}
