/*
 * Builds each sign-in step identifier from its field name under this class's name. The three step
 * groups share suffixes, so the field name alone keeps SkipDirectionAction apart from
 * SkipIxdetorAction and SkipPartnerAction.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.SignIn
{
	/// <summary>
	/// Identifiers for the sign-in flow's direction, Ixdetor and partner steps.
	/// </summary>
	public static class SignInAutomationIds
	{
		/// <summary>
		/// This params overload is internal, so other classes in the assembly can nest their ids
		/// under SignInAutomationIds.
		/// </summary>
		internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds) =>
			Automation.ConstructAutomationId(nameof(SignInAutomationIds), id, parentIds);

		public static readonly string SkipDirectionAction = ConstructAutomationId();
		public static readonly string ContinueDirectionAction = ConstructAutomationId();
		public static readonly string CancelDirectionAction = ConstructAutomationId();
		public static readonly string SkipIxdetorAction = ConstructAutomationId();
		public static readonly string SignInIxdetorAction = ConstructAutomationId();
		public static readonly string LaunchPageIxdetorAction = ConstructAutomationId();
		/// <summary>
		/// Each step has its own skip and cancel fields, because a single shared field would give
		/// all steps identical arguments.
		/// </summary>
		public static readonly string SkipPartnerAction = ConstructAutomationId();
		public static readonly string CancelPartnerAction = ConstructAutomationId();
	}
}
