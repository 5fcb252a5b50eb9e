/*
 * Proxy choice identifiers, built directly by Automation.ConstructAutomationId from this class's
 * name and the field name, without any parent ids.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Preferences
{
	public static class ProxySettingAutomationIDs
	{
		internal static string ConstructAutomationId([CallerMemberName] string id = "") =>
			Automation.ConstructAutomationId(nameof(ProxySettingAutomationIDs), id);

		public static readonly string DoNotUseProxy = ConstructAutomationId();
		public static readonly string AutoDetectProxy = ConstructAutomationId();
	}
}
