/*
 * Builds the Main mode ids as a two-level tree under "NavigationAutomationIds.MainAutomationIds".
 * The top-level fields take only their own name. Each nested class adds its class name as a
 * segment before its fields' names. Each nested ConstructAutomationId passes its class name as
 * parentId to the outer private method, which hands both on to
 * NavigationAutomationIds.ConstructAutomationId. The C# compiler fills id with the name of the
 * field being initialised.
 */
using System.Runtime.CompilerServices;
using static CyveZo.Fuse3.Automation.NavigationAutomationIds;

namespace CyveZo.Fuse3.Automation;

public static class MainAutomationIds
{
    /// <summary>
    /// An empty parentId is dropped by Automation.ConstructAutomationId, so Instruments becomes
    /// "NavigationAutomationIds.MainAutomationIds.Instruments" with no blank segment.
    /// </summary>
    private static string ConstructAutomationId([CallerMemberName] string id = "", string parentId = "") => NavigationAutomationIds.ConstructAutomationId(id, nameof(MainAutomationIds), parentId);

    // Primary Actions
    public static readonly string Patient = ConstructAutomationId(parentId: "");
    public static readonly string Instruments = ConstructAutomationId(parentId: "");
    public static readonly string Fitting = ConstructAutomationId(parentId: "");
    public static readonly string Summary = ConstructAutomationId(parentId: "");

    public static class PatientAutomationIds
    {
        /// <summary>
        /// Profile resolves to
        /// "NavigationAutomationIds.MainAutomationIds.PatientAutomationIds.Profile". The nested
        /// class may call the outer private method because it is declared inside it.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => MainAutomationIds.ConstructAutomationId(id, nameof(PatientAutomationIds));

        // Secondary Actions
        public static readonly string Profile = ConstructAutomationId();
        public static readonly string Assist = ConstructAutomationId();
        public static readonly string DataLogging = ConstructAutomationId();
        public static readonly string Education = ConstructAutomationId();
        public static readonly string HearingLossSimulator = ConstructAutomationId();
    }

    public static class InstrumentsAutomationIds
    {
        /// <summary>
        /// Because the class name is a segment, PhysicalProperties here is
        /// "NavigationAutomationIds.MainAutomationIds.InstrumentsAutomationIds.PhysicalProperties",
        /// not the same as ExpressFitAutomationIds.PhysicalProperties.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => MainAutomationIds.ConstructAutomationId(id, nameof(InstrumentsAutomationIds));

        // Secondary Actions
        public static readonly string InstrumentDetails = ConstructAutomationId();
        public static readonly string PhysicalProperties = ConstructAutomationId();
        public static readonly string Accessories = ConstructAutomationId();
    }

    public static class FittingAutomationIds
    {
        /// <summary>
        /// The id is taken from the field name as spelled, so renaming a field such as
        /// GainAdustments changes its id string.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => MainAutomationIds.ConstructAutomationId(id, nameof(FittingAutomationIds));

        // Secondary Actions
        public static readonly string GainAdustments = ConstructAutomationId();
        public static readonly string AdvancedFeatures = ConstructAutomationId();
        public static readonly string EnvironmentalOptimizer = ConstructAutomationId();
        public static readonly string DeviceControls = ConstructAutomationId();
    }

    public static class SummaryAutomationIds
    {
        /// <summary>
        /// FittingSummary gives
        /// "NavigationAutomationIds.MainAutomationIds.SummaryAutomationIds.FittingSummary".
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => MainAutomationIds.ConstructAutomationId(id, nameof(SummaryAutomationIds));

        // Secondary Actions
        public static readonly string FittingSummary = ConstructAutomationId();
        public static readonly string ClinicianReport = ConstructAutomationId();
        public static readonly string PatientReport = ConstructAutomationId();
    }
}
