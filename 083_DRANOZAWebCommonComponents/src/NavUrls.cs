/*
 * Route paths held as compile-time constant strings and nested by app area. Many children are
 * built by interpolating a parent Index, so one edit to that parent moves every path derived from
 * it. Literal braces written as {{ }} survive as route-template parameters such as {sessionType},
 * so some constants are templates to match rather than finished URLs.
 */
namespace DRANOZA.Web.CommonComponents;

public static class NavUrls
{
    public const string Index = "/";

    public static class Home
    {
        public const string Index = "/home";

        public static class Connection
        {
            public const string Index = "/home/connection";
            /// <summary>
            /// Index here binds to Connection.Index, giving
            /// "/home/connection/{sessionType}/detection".
            /// </summary>
            public const string Detection = $"{Index}/{{sessionType}}/detection";
        }
    }

    public static class Patients
    {
        public const string Index = "/patients";
        /// <summary>
        /// Yields "/patients/{Fswlaunched:bool?}", an optional parameter constrained to bool, so
        /// both "/patients" and "/patients/true" fit the template.
        /// </summary>
        public const string List = $"{Index}/{{Fswlaunched:bool?}}";
        /// <summary>
        /// These four are literals that are not built from Index, so changing Patients.Index leaves
        /// them as they are; the WithPatientId forms add an unconstrained {PatientId} parameter.
        /// </summary>
        public const string Profile = "/patients/profile";
        public const string ProfileWithPatientId = "/patients/{PatientId}/profile";
        public const string Audiogram = "/patients/audiogram";
        public const string AudiogramWithPatientId = "/patients/{PatientId}/audiogram";
    }

    public static class Preferences
    {
        public const string Index = "/preferences";
        /// <summary>
        /// Each resolves from Preferences.Index; for example, Clinic becomes "/preferences/clinic".
        /// </summary>
        public const string Clinic = $"{Index}/clinic";
        public const string Machine = $"{Index}/machine";
        public const string Proxy = $"{Index}/proxy";
        public const string User = $"{Index}/user";
        public const string WebUpdates = $"{Index}/web-updates";
    }

    public static class Fitting
    {
        public const string Index = "/fitting";

        public static class Patient
        {
            /// <summary>
            /// Full qualification is needed here: a bare {Index} would refer to Patient.Index
            /// itself, a circular constant definition that the compiler rejects.
            /// </summary>
            public const string Index = $"{NavUrls.Fitting.Index}/patient";
            /// <summary>
            /// Resolves to "/fitting/patient/profile".
            /// </summary>
            public const string Profile = $"{NavUrls.Fitting.Patient.Index}/profile";
            public const string InSitu = $"{NavUrls.Fitting.Patient.Index}/in-situ";
            public const string DataLogging = $"{NavUrls.Fitting.Patient.Index}/datalogging";
            /// <summary>
            /// The segment is "timeline", which is unrelated to the member name, so search by path
            /// rather than by name when matching routes.
            /// </summary>
            public const string CyveZoAssist = $"{NavUrls.Fitting.Patient.Index}/timeline";
        }

        public static class GainAdjustments
        {
            public const string Index = $"{NavUrls.Fitting.Index}/gain-adjustments";
            public const string FineTuning = $"{NavUrls.Fitting.GainAdjustments.Index}/finetuning";
            /// <summary>
            /// Here and for AcceptanceManager below, the path segments (evft2, satisfy) do not
            /// repeat the member names.
            /// </summary>
            public const string EnvironmentalOptimizerII = $"{NavUrls.Fitting.GainAdjustments.Index}/evft2";
            public const string AutoRem = $"{NavUrls.Fitting.GainAdjustments.Index}/auto-rem";
            public const string AcceptanceManager = $"{NavUrls.Fitting.GainAdjustments.Index}/satisfy";
        }

        public static class AdvancedFeatures
        {
            public const string Index = $"{NavUrls.Fitting.Index}/advanced-features";
            public const string Speech = $"{NavUrls.Fitting.AdvancedFeatures.Index}/speech";
            public const string Comfort = $"{NavUrls.Fitting.AdvancedFeatures.Index}/comfort";
            public const string TSG = $"{NavUrls.Fitting.AdvancedFeatures.Index}/tsg";
            public const string CROS = $"{NavUrls.Fitting.AdvancedFeatures.Index}/cros";
        }

        public static class DeviceControls
        {
            public const string Index = $"{NavUrls.Fitting.Index}/device-controls";
            public const string ManualControls = $"{NavUrls.Fitting.DeviceControls.Index}/manual-controls";
            public const string StandardBeeps = $"{NavUrls.Fitting.DeviceControls.Index}/standard-beeps";
            public const string Accessories = $"{NavUrls.Fitting.DeviceControls.Index}/accessories";
        }

        public static class Finalize
        {
            public const string Index = $"{NavUrls.Fitting.Index}/finalize";
            /// <summary>
            /// Summary resolves to "/fitting/finalize/fitting-summary".
            /// </summary>
            public const string Summary = $"{NavUrls.Fitting.Finalize.Index}/fitting-summary";
            public const string Reports = $"{NavUrls.Fitting.Finalize.Index}/reports";
            public const string SaveOptions = $"{NavUrls.Fitting.Finalize.Index}/save-options";
        }

        public static class InstrumentSetup
        {
            public const string Index = $"{NavUrls.Fitting.Index}/instrument-setup";
            public const string PhysicalProperties = $"{NavUrls.Fitting.InstrumentSetup.Index}/physical-properties";
            public const string Reconfigure = $"{NavUrls.Fitting.InstrumentSetup.Index}/reconfigure";
        }

    }

    public static class Catalog
    {
        public const string Index = "/catalog";
    }

    public static class Resources
    {
        public const string Index = "/resources";
    }

    public static class Tools
    {
        public const string Index = "/tools";
    }

    public static class Updates
    {
        public const string Index = "/updates";

        public static class AccessoryUpdater
        {
            /// <summary>
            /// Root is a literal equal to Updates.Index and is not derived from it.
            /// </summary>
            public const string Root = "/updates";
            /// <summary>
            /// AccessoryUpdater declares no Index, so {Index} resolves to Updates.Index, giving
            /// "/updates/accessoryupdater/detect"; adding an Index member here would silently
            /// change both paths.
            /// </summary>
            public const string Detect = $"{Index}/accessoryupdater/detect";
            public const string Update = $"{Index}/accessoryupdater/update";
        }
    }
}
