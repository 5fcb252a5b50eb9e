/*
 * Two update modes; Status is the value PatientModel starts with.
 */
namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    public enum UpdateType
    {
        Status,
        OptionalConsents,
    }
}
