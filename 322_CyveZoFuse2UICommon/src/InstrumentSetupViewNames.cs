/*
 * View names for instrument setup; InstrumentDetailsMain has the same value as
 * MainViewNames.InstrumentDetailsMain, so either constant names the same view.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class InstrumentSetupViewNames
    {
        public const string DFSCalibrationView = nameof(DFSCalibrationView);
        public const string PhysicalPropertiesPage = nameof(PhysicalPropertiesPage);
        public const string InstrumentDetailsMain = nameof(InstrumentDetailsMain);
        public const string InstrumentSetupMainContent = nameof(InstrumentSetupMainContent);
    }
}
