/*
 * Lists startup stages, numbered in declaration order from Phase1 = 0 to PostStartup = 13.
 */
namespace CyveZo.Fuse3.Shared.Common;

public enum Phase
{
    Phase1 = 0,
    Immediately,
    Phase2,
    Phase3,
    Phase4,
    LoadRemoteResources,
    Essential68,
    Essential69,
    BEFORE_SHOW_UI,
    ServicesLoaded,
    App,
    PatientStart,
    Appointment,
    PostStartup,
}
