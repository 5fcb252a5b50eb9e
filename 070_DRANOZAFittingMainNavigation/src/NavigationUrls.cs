// ReSharper disable All

namespace DRANOZA.Fitting.MainNavigation
{
    /// <summary>
    /// Holds route paths under "/fitting" as C# constants, which are copied into each referencing
    /// assembly at compile time, so a changed value only takes effect in assemblies that are
    /// rebuilt.
    /// </summary>
    public class NavigationUrls
    {
        // Top level URLs
        public const string PatientProfile = "/fitting/patient/profile";
        public const string PatientInSitu = "/fitting/patient/in-situ";
        public const string PatientDataLogging = "/fitting/patient/datalogging";
        /// <summary>
        /// The final segment "timeline" does not match the constant name, so searching routes by
        /// name will not find this page.
        /// </summary>
        public const string PatientCyveZoAssist = "/fitting/patient/timeline";
        public const string InstrumentSetupPhysicalProperties = "/fitting/instrument-setup/physical-properties";
        public const string InstrumentSetupReconfigure = "/fitting/instrument-setup/reconfigure";
        public const string GainAdjustmentsFineTuning = "/fitting/gain-adjustments/finetuning";
        /// <summary>
        /// The final segment is "evft2", not a form of the constant name.
        /// </summary>
        public const string GainAdjustmentsEnvironmentalOptimizerII = "/fitting/gain-adjustments/evft2";
        public const string GainAdjustmentsAutoRem = "/fitting/gain-adjustments/auto-rem";
        /// <summary>
        /// The final segment is "satisfy", which differs from the constant name.
        /// </summary>
        public const string GainAdjustmentsAcceptanceManager = "/fitting/gain-adjustments/satisfy";
        public const string AdvancedFeaturesSpeech = "/fitting/advanced-features/speech";
        public const string AdvancedFeaturesComfort = "/fitting/advanced-features/comfort";
        public const string AdvancedFeaturesTSG = "/fitting/advanced-features/tsg";
        public const string AdvancedFeaturesCROS = "/fitting/advanced-features/cros";
        public const string DeviceControlsManualControls = "/fitting/device-controls/manual-controls";
        public const string DeviceControlsStandardBeeps = "/fitting/device-controls/standard-beeps";
        public const string DeviceControlsAccessories = "/fitting/device-controls/accessories";
        public const string FinalizeSummary = "/fitting/finalize/fitting-summary";
        public const string FinalizeReports = "/fitting/finalize/reports";
        public const string FinalizeSaveOptions = "/fitting/finalize/save-options";

        // Group level URLs
        public static class Groups
        {
            /// <summary>
            /// Every page constant above begins with one of these group paths followed by "/".
            /// </summary>
            public const string Patient = "/fitting/patient";
            public const string InstrumentSetup = "/fitting/instrument-setup";
            public const string GainAdjustments = "/fitting/gain-adjustments";
            public const string AdvancedFeatures = "/fitting/advanced-features";
            public const string DeviceControls = "/fitting/device-controls";
            /// <summary>
            /// Three page paths, FinalizeSummary, FinalizeReports and FinalizeSaveOptions, sit
            /// under this group.
            /// </summary>
            public const string Finalize = "/fitting/finalize";
        }
    }
}
// ReSharper restore All
