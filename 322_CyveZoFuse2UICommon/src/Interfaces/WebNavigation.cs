namespace CyveZo.Fuse2.UICommon.Interfaces;

/// <summary>
/// The web pages a webpage action request navigates to.
/// </summary>
public enum WebNavigation
{
    Index,
    SessionHome,
    PatientList,
    PatientListDisabled,
    DeviceDetection,
    AutofitDetection,
    Preferences
}
