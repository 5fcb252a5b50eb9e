namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// The type of the section (Clinician, Patient, Both) Note: reflects specific to clinician or patient
/// report. Not the same as the report subtypes which are Both(0), Clinician(1) and Patient(2).
/// </summary>
public enum SectionType
{
    /// <summary>
    /// Clinician report section
    /// </summary>
    Clinician,

    /// <summary>
    /// Patient report section
    /// </summary>
    Patient,

    /// <summary>
    /// Both (clinician and patient) report sections
    /// </summary>
    Both,

    /// <summary>
    /// No section
    /// </summary>
    None
}
