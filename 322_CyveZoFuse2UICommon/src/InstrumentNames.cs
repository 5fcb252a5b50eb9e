/*
 * Region and view names for instrument setup and details. Most values equal their field names via
 * nameof; InstrumentsBurger is a literal with the same text, and InstrumentInfoTabRegion is the
 * one whose value differs.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class InstrumentNames
    {
        public const string InstrumentsDetailsDialogContent = nameof(InstrumentsDetailsDialogContent);
        public const string InstrumentsBurger = "InstrumentsBurger";
        public const string InstrumentSetupWholeRegion = nameof(InstrumentSetupWholeRegion);
        public const string InstrumentSetupContentRegion = nameof(InstrumentSetupContentRegion);
        public const string InstrumentSetupFooterRegion = nameof(InstrumentSetupFooterRegion);
        public const string InstrumentsNavigation = nameof(InstrumentsNavigation);
        /// <summary>
        /// The value is "DetailsTabRegion", so a look-up by this constant and one by a plain
        /// "InstrumentInfoTabRegion" string would not meet.
        /// </summary>
        public const string InstrumentInfoTabRegion = "DetailsTabRegion";
        public const string DetailsLowerRegion = nameof(DetailsLowerRegion);
        public const string InstrumentsMainContent = nameof(InstrumentsMainContent);
        public const string InstrumentsCommunicationInterfaceRegion = nameof(InstrumentsCommunicationInterfaceRegion);
        public const string InstrumentsConnectRegion = nameof(InstrumentsConnectRegion);
        public const string InstrumentsConnectionAssistanceRegion = nameof(InstrumentsConnectionAssistanceRegion);
        public const string SelectInstrumentView = nameof(SelectInstrumentView);
    }
}
