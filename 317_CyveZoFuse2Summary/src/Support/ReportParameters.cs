/*
 * Gathers the string keys used to name report settings and dialog texts, so that callers share the
 * same spellings. Each constant's value matches its name, except DialogId, whose value is
 * "ReportDialog".
 */
namespace CyveZo.Fuse2.Summary.Support
{
    public class ReportParameters
    {
        public const string Report = "Report";
        public const string ReportStatus = "ReportStatus";
        public const string ReportLanguage = "ReportLanguage";
        public const string SessionLanguage = "SessionLanguage";
        public const string ReportType = "ReportType";
        public const string ReportLargeFont = "ReportLargeFont";
        public const string ReportNoFontChange = "ReportNoFontChange";
        public const string PrintPreview = "PrintPreview";
        public const string DialogId = "ReportDialog";
        public const string CloseButtonText = "CloseButtonText";
        public const string PrintButtonText = "PrintButtonText";
        public const string ReportTitleText = "ReportTitleText";
    }
}
