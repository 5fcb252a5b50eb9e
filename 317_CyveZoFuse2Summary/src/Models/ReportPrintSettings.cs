/*
 * Payload for CombinedReportSettingsEvent holding the SummaryReportSubType to print. It is set by
 * the constructor and writable afterwards.
 */
namespace CyveZo.Fuse2.Summary.Models
{
    public class ReportPrintSettings
    {
        #region Properties

        public SummaryReportSubType PrintSection { get; set; }

        #endregion



        #region Constructor

        public ReportPrintSettings(SummaryReportSubType reportSubType)
        {
            PrintSection = reportSubType;
        }

        #endregion
    }
}
