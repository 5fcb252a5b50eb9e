/*
 * Identifiers for the patient profile page, nested under PatientAutomationIds with this class's
 * name as parent. Its builder is internal, so other classes in the assembly can reach it.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Patient
{
	public static class ProfileAutomationIds
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			PatientAutomationIds.ConstructAutomationId(id, nameof(ProfileAutomationIds));

		public static readonly string FitPatientAction = ConstructAutomationId();
		public static readonly string SaveAction = ConstructAutomationId();
		/// <summary>
		/// Fields ending in AutomationIDs or AutomationID keep that suffix in the captured name,
		/// because CallerMemberName uses the field name exactly as written.
		/// </summary>
		public static readonly string ExperienceLevelsAutomationIDs = ConstructAutomationId();
		public static readonly string AcceptableNoiseLevelsAutomationIDs = ConstructAutomationId();
		public static readonly string TargetRulesAutomationIDs = ConstructAutomationId();
		public static readonly string GainsPercentageAutomationIDs = ConstructAutomationId();
		public static readonly string RecalculateTargetCurvesAutomationID = ConstructAutomationId();
		public static readonly string OpenAudiogramAction = ConstructAutomationId();
	}
}
