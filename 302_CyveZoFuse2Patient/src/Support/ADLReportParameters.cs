/*
 * String keys for dialog parameters; Report carries the generated FixedDocument back from the
 * report dialog.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public class ADLReportParameters
    {
        public const string Report = "Report";
        public const string ReportStatus = "ReportStatus";
    }
}
