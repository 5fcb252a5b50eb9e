namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// All report generation types for the summary module.
/// </summary>
public enum SummaryReportType
{
    /// <summary>
    /// Reports related to clinician
    /// </summary>
    Clinician,

    /// <summary>
    /// Reports related to patient
    /// </summary>
    Patient,

    /// <summary>
    /// Fitting summary report and the patient results report (wise) generates feature check log files.
    /// </summary>
    FittingSummary,

    /// <summary>
    /// The combined report option allows the user to build a single report with sections from multiple standard reports.
    /// Each layout section has a section type property that determines which report list the conditional table to use.
    /// Checkboxes are added to each report to control output.
    /// </summary>
    CombinedReport,
}
