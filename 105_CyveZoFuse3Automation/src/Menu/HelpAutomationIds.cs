/*
 * Identifiers for the Help menu entries. Each public field is initialized by calling
 * ConstructAutomationId with no arguments. That call records the field's own name and passes it to
 * MenuAutomationIds, with this class's name as the single parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Menu
{
    public static class HelpAutomationIds
    {
        /// <summary>
        /// Example: AboutAction calls MenuAutomationIds.ConstructAutomationId("AboutAction",
        /// "HelpAutomationIds"), which in turn calls
        /// Automation.ConstructAutomationId("MenuAutomationIds", "AboutAction",
        /// ["HelpAutomationIds"]).
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") =>
            MenuAutomationIds.ConstructAutomationId(id, nameof(HelpAutomationIds));

        public static readonly string HelpAction = ConstructAutomationId();
        public static readonly string FeaturesAndSpecsAction = ConstructAutomationId();
        /// <summary>
        /// CableGuideAction, ConnectionAssistantAction and FeatureDemoAction share names with
        /// hamburger menu fields. Their arguments still differ, because the root passed to
        /// Automation.ConstructAutomationId here is MenuAutomationIds.
        /// </summary>
        public static readonly string CableGuideAction = ConstructAutomationId();
        public static readonly string CademyAction = ConstructAutomationId();
        public static readonly string CommerceAction = ConstructAutomationId();
        public static readonly string CheckForUpdatesAction = ConstructAutomationId();
        public static readonly string ConnectionAssistantAction = ConstructAutomationId();
        public static readonly string FeatureDemoAction = ConstructAutomationId();
        public static readonly string BrandServiceSupportAction = ConstructAutomationId();
        public static readonly string BrandWebsiteAction = ConstructAutomationId();
        public static readonly string BrandTVWebsiteAction = ConstructAutomationId();
        public static readonly string AboutDSLv5Action = ConstructAutomationId();
        public static readonly string AboutAction = ConstructAutomationId();
        public static readonly string CounselingAction = ConstructAutomationId();
        public static readonly string AudiogramCounselingAction = ConstructAutomationId();
        public static readonly string EducationAction = ConstructAutomationId();
        public static readonly string HearingLossSimulatorAction = ConstructAutomationId();
    }
}
