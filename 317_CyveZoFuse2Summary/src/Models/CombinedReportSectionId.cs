namespace CyveZo.Fuse2.Summary.Models;

/// <summary>
/// Sections that can be individually ordered in the layout section table. Also includes PatientNotes as a valid section Id.
/// </summary>
public enum CombinedReportSectionId
{
    /// <summary>
    /// Members are in alphabetical order; code storing these by number depends on that order being
    /// kept.
    /// </summary>
    AcceptanceManager,
    Accessories,
    Audiograms,
    Checklist,
    ClinicInformation,
    DeviceControls,
    EarToEar,
    EnvironmentalOptimizer,
    FittingSessionInformation,
    HearingInstrumentCare,
    Instruments,
    NextAppointment,
    NoiseTracker,
    PatientInformation,
    ProgramGuide,
    Programs,
    SessionNotes,
    UseTimePerProgram,
    WirelessAccessories,

    /// <summary>
    /// Patient notes is not an actual section in the report tables. But it can be used as a section identifier.
    /// </summary>
    PatientNotes,
}
