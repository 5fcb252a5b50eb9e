/*
 * Positional record holding a patient id and optional session details; omitted session id defaults
 * to null and both flags to false.
 */
namespace DRANOZA.Web.Interfaces;

public record LaunchInfo(
    long PatientId,
    DateTime? SelectedSessionDate,
    Guid? PatientGuid,
    long? SessionId = null,
    bool IsLaunchPad = false,
    bool IsLegacy = false);
