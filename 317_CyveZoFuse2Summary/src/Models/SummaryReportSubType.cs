namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// Contains Report subtypes used for processing.
/// </summary>
public enum SummaryReportSubType
{
    /// <summary>
    /// Combined clinician and patient type, this is the original combined report.
    /// </summary>
    Both,

    /// <summary>
    /// Will create a clinician report with all related sections for both.
    /// </summary>
    Clinician,

    /// <summary>
    /// Will create a patient report with all related sections for both. 
    /// </summary>
    Patient
}
