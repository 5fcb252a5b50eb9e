/*
 * Names for main pages and views. Most values come from nameof; FullPage, TestDeviceStartPage and
 * TestDeviceParentPage use literals whose text differs from the field name.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class MainViewNames
    {
        /// <summary>
        /// Same text as InstrumentSetupViewNames.InstrumentDetailsMain.
        /// </summary>
        public const string InstrumentDetailsMain = nameof(InstrumentDetailsMain);
        /// <summary>
        /// Value is "FullPageView", not "FullPage".
        /// </summary>
        public const string FullPage = "FullPageView";
        public const string MainView = nameof(MainView);
        public const string MainSystemContentView = nameof(MainSystemContentView);
        public const string PatientPage = nameof(PatientPage);
        public const string CounselingPage = nameof(CounselingPage);
        public const string InstrumentPage = nameof(InstrumentPage);
        public const string FittingPage = nameof(FittingPage);
        public const string StandAloneMainView = nameof(StandAloneMainView);
        /// <summary>
        /// Same text as ThemingViewNames.THEMING_TOOL_VIEW; changing one alone makes them differ.
        /// </summary>
        public const string ThemingToolView = nameof(ThemingToolView);
        public const string SandboxView = nameof(SandboxView);
        /// <summary>
        /// BeepsVCView and BeepsVCPage are distinct strings, so they name two different targets.
        /// </summary>
        public const string BeepsVCView = nameof(BeepsVCView);
        public const string AccessoriesPairingView = nameof(AccessoriesPairingView);
        public const string DataLoggingView = nameof(DataLoggingView);
        public const string JALLERIXBackgroundView = nameof(JALLERIXBackgroundView);
        /// <summary>
        /// Value is "TDStart".
        /// </summary>
        public const string TestDeviceStartPage = "TDStart";
        /// <summary>
        /// Value is "TestDevice", the same text as MenuIDs.TestDevice.
        /// </summary>
        public const string TestDeviceParentPage = "TestDevice";
        public const string AdvancedFeaturesPage = nameof(AdvancedFeaturesPage);
        public const string BeepsVCPage = nameof(BeepsVCPage);
        public const string TSGMainView = nameof(TSGMainView);
        public const string SummaryPageView = nameof(SummaryPageView);
    }
}
