/*
 * Ids for navigation items across patient, fitting, instrument, counseling, stand-alone and report
 * screens. Many values are literals that differ from their field names, so code that finds an item
 * by id must use the value, and several values also equal MenuIDs values.
 */
namespace CyveZo.Fuse2.UICommon
{

    public static class NavigationItemIds
    {
        /// <summary>
        /// Same text as the default navigationID of ISyneNia's ResetSelection, DisableNavigation
        /// and EnableNavigation.
        /// </summary>
        public const string MainScreenNavigation = nameof(MainScreenNavigation);
        public const string MainScreenNavigationReport = nameof(MainScreenNavigationReport);
        /// <summary>
        /// Value is "Patient".
        /// </summary>
        public const string Client = "Patient";
        public const string Profile = nameof(Profile);
        public const string InSitu = nameof(InSitu);
        /// <summary>
        /// Value is "Assist".
        /// </summary>
        public const string TimelineToast = "Assist";
        public const string DataLogging = nameof(DataLogging);
        public const string Conference = nameof(Conference);
        public const string Fitting = nameof(Fitting);
        public const string FineTuning = nameof(FineTuning);
        public const string AutoREM = nameof(AutoREM);
        /// <summary>
        /// Value is "EnvironmentalOptimizer", the same text as MenuIDs.EnvironmentalOptimizer.
        /// </summary>
        public const string FittingEVFT = "EnvironmentalOptimizer";
        public const string AcceptanceManager = nameof(AcceptanceManager);
        /// <summary>
        /// A literal that matches both the field name and MenuIDs.ChangeFittingType.
        /// </summary>
        public const string ChangeFittingType = "ChangeFittingType";
        public const string AdvancedFeatures = "AdvancedFeatures";
        public const string Comfort = nameof(Comfort);
        public const string Speech = nameof(Speech);
        public const string TSG = nameof(TSG);
        /// <summary>
        /// Value is "CrosBiCros", in mixed case.
        /// </summary>
        public const string CROSBICROS = "CrosBiCros";
        /// <summary>
        /// Value is "DeviceControls", unlike MenuIDs.BeepsVC, whose value is "BeepsVC".
        /// </summary>
        public const string BeepsVC = "DeviceControls";
        public const string StandardBeeps = "StandardBeeps";
        public const string ManualControls = "ManualControls";
        /// <summary>
        /// Value is "Accessories", the same text as MenuIDs.ACCESSORIES.
        /// </summary>
        public const string InstrumentAccessoryPairing = "Accessories";
        public const string Instruments = nameof(Instruments);
        public const string InstrumentDetails = "InstrumentDetails";
        /// <summary>
        /// Value is "PhysicalProperties", without the Instrument prefix; MenuIDs.PhysicalProperties
        /// has the same text.
        /// </summary>
        public const string InstrumentPhysicalProperties = "PhysicalProperties";
        /// <summary>
        /// Value is "GainAdjustmentProperties", without the Instrument prefix.
        /// </summary>
        public const string InstrumentGainAdjustmentProperties = "GainAdjustmentProperties";
        public const string Calibration = "Calibration";
        public const string Counseling = nameof(Counseling);
        public const string AudiogramView = nameof(AudiogramView);
        public const string StandAloneNavigation = nameof(StandAloneNavigation);
        public const string Recent = nameof(Recent);
        public const string All = nameof(All);
        public const string Manage = nameof(Manage);
        public const string StandAlonePatient = nameof(StandAlonePatient);
        public const string Import = nameof(Import);
        public const string Export = nameof(Export);
        public const string Summary = nameof(Summary);
        public const string FittingSummary = nameof(FittingSummary);
        public const string ClinicianReport = nameof(ClinicianReport);
        public const string PatientReport = nameof(PatientReport);
        public const string CombinedReport = nameof(CombinedReport);
        public const string SaveOptions = nameof(SaveOptions);
    }
}
